namespace Oblatix.ManicTime.Server.ProductivityAndCategories.Settings;

/// <summary>
/// A category with its chart color ("#rrggbb").
/// </summary>
public record CategoryModel(int Id, string Name, string Color);
