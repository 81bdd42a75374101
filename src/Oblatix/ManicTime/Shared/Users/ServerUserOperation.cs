namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// What one user may do with another.
/// </summary>
public enum ServerUserOperation
{
    RemoveUser,
    ReadFullUser,
    GenerateReports,
    DisableUser,
    ChangeUserPassword,
    ChangeUserEmail,
    DeleteScreenshots,
    ClearScreenshots,
    EditUser,
    MoveUser,
    ChangeUserName,
    DeleteUser
}
