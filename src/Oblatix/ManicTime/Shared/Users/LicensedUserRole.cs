namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A role that the licence counts seats for. No role is named yet: every user takes a seat.
/// </summary>
public enum LicensedUserRole
{
}
