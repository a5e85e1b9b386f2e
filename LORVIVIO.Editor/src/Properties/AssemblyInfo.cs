using System.Runtime.CompilerServices;

// The command customisation window of the controls library adds user-created menus, toolbars
// and command instances through the command manager's internal members.
[assembly: InternalsVisibleTo("LORVIVIO.Editor.Controls")]
