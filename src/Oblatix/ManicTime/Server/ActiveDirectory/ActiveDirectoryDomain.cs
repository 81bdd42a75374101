/*
 * Value-compared record holding an Active Directory domain's name.
 */
namespace Oblatix.ManicTime.Server.ActiveDirectory;

public record ActiveDirectoryDomain(string Name);
