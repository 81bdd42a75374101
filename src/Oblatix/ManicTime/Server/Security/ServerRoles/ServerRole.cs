namespace Oblatix.ManicTime.Server.Security.ServerRoles;

/// <summary>
/// A role on the server and the ids of the users who hold it.
/// </summary>
public record ServerRole(string RoleId, string Name, int[] UserIds);
