namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

/// <summary>
/// The users and teams that a user picker offers.
/// </summary>
public record UserPickerModel(UserPickerItemModel[] Users, UserPickerItemModel[] Teams);

public record UserPickerItemModel(int Id, string Name);
