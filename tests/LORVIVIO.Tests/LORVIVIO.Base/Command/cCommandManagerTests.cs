/*
 * Checks that when a command's redo throws, the manager keeps that command as the next redo and
 * does not move it to the undo side, so a later redo can still complete it.
 */
using System;
using LORVIVIO.Base.Command;
using Xunit;

namespace LORVIVIO.Tests.Base.Command
{
    /// <summary>
    /// Undo and redo through the command manager.
    /// </summary>
    public class cCommandManagerTests
    {
        private sealed class FlakyCommand : iCommand
        {
            public int FailuresLeft;
            public override String Name { get { return "Flaky"; } }
            public override Boolean CanUndo { get { return true; } }

            public override void Redo()
            {
                // Post-decrement compares the old count, so FailuresLeft = 1 throws once, leaves
                // 0, and the next call reaches base.Redo.
                if (FailuresLeft-- > 0)
                    throw new InvalidOperationException("Redo failed.");
                base.Redo();
            }
        }

        [Fact]
        public void FailedRedoKeepsTheCommandForAnotherTry()
        {
            cCommandManager manager = new cCommandManager();
            FlakyCommand command = new FlakyCommand();
            manager.Do(command);
            manager.Undo();

            command.FailuresLeft = 1;
            // There is no Assert.Throws here, so the test expects manager.Redo to absorb the
            // exception from the command.
            manager.Redo();
            Assert.Same(command, manager.GetNextRedoCommand());
            Assert.False(manager.CanUndo());

            // The second attempt succeeds and moves the command across to the undo side.
            manager.Redo();
            Assert.False(manager.CanRedo());
            Assert.Same(command, manager.GetNextUndoCommand());
        }
    }
}
