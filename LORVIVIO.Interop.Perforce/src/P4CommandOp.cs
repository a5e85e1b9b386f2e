/*
 * Lists the Perforce commands as an enum, one member per command.
 */
namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Members have no explicit values, so each takes its position from zero (Add = 0, Annotate =
    /// 1); inserting a name shifts every later value, which matters wherever values are stored or
    /// compared as numbers.
    /// </summary>
    public enum P4CommandOp
    {
        Add, Annotate, Attribute, Branch, Branches, Change, Changes, Changelist, 
        Changelists, Clean, Client, Clients, Copy, Counter, Counters, Cstat,
        Delete, Depot, Depots, Describe, Diff, Diff2, Dirs, Edit, Filelog, Files,
        Fix, Fixes, Flush, Fstat, Grep, Group, Groups, Have, Help, Info, Integrate,
        Integrated, Interchanges, Istat, Job, Jobs, Key, Keys, Label, Labels, 
        Labelsync, List, Lock, Logger, Login, Logout, Merge, Move, Opened, Passwd,
        Populate, Print, Protect, Protects, Prune, Rec, Reconcile, Reload, Rename,
        Reopen, Resolve, Resolved, Revert, Review, Reviews, Set, Shelve, Status,
        Sizes, Stream, Streams, Submit, Sync, Tag, Tickets, Undo, Unload, Unlock,
        Unshelve, Update, User, Users, Where, Workspace, Workspaces,
    } // P4CommandOp
} // LORVIVIO.Interop.Perforce namespace
