/*
 * Lets nested using blocks override the mouse cursor. Each instance pushes a cursor onto one
 * static stack shared by all instances and sets it as the override. Dispose pops and restores the
 * cursor below, or clears the override.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace DorroVik
{
    using System;

    [System.Reflection.Obfuscation(Feature = "renaming")]
    public class StackedCursorOverride : IDisposable
    {
        private static readonly Stack<Cursor> CursorStack;

        static StackedCursorOverride()
        {
            CursorStack = new Stack<Cursor>();
        }

        public StackedCursorOverride(bool ignorePush=false)
        {
            // With ignorePush nothing is pushed, yet Dispose still pops, so disposing it ends an
            // override set by an enclosing instance.
            if (!ignorePush)
            {
                Cursor overrideTo = Cursors.Wait;
                CursorStack.Push(overrideTo);
                Mouse.OverrideCursor = overrideTo;
            }
        }
        public StackedCursorOverride(Cursor cursor)
        {
            CursorStack.Push(cursor);
            Mouse.OverrideCursor = cursor;
        }

        public void Dispose()
        {
            if (CursorStack.Count == 0)
            {
                Mouse.OverrideCursor = null;
                return;
            }

            Cursor overriden = CursorStack.Pop();

            // Cleared when the stack is now empty or the cursor below equals the popped one. With
            // two nested wait cursors, disposing the inner one clears the override while the outer
            // is still pushed.
            if (CursorStack.Count <= 0 || CursorStack.Peek() == overriden)
            {
                Mouse.OverrideCursor = null;
            }
            else
            {
                Mouse.OverrideCursor = CursorStack.Peek();
            }
        }
    }
}
