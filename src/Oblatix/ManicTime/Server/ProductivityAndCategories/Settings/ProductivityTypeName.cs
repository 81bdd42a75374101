using Oblatix.ManicTime.Shared.ProductivityAndCategories;

namespace Oblatix.ManicTime.Server.ProductivityAndCategories.Settings;

/// <summary>
/// The record alone keeps no name unique per type.
/// </summary>
public record ProductivityTypeName(ProductivityType ProductivityType, string Name);
