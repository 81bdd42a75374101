namespace Oblatix.ManicTime.Shared.ProductivityAndCategories;

/// <summary>
/// Productive is the only member and also the default value, 0.
/// </summary>
public enum ProductivityType
{
    Productive
}
