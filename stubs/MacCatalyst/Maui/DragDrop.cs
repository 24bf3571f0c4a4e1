// Stand-in for MAUI's Mac Catalyst drag-and-drop event details (PlatformDragEventArgs.DropSession and
// SetDropProposal, PlatformDropEventArgs.DropSession), for building and running the Mac Catalyst code on
// Linux. Plain net10.0 MAUI's platform args are empty; here each one can carry what the Mac hands over. A test
// that plays the user dragging files makes them with MacCatalystDragDrop.CreateDragArgs/CreateDropArgs and
// passes them to DragEventArgs/DropEventArgs.
using System;
using System.Runtime.CompilerServices;
using UIKit;

namespace Microsoft.Maui.Controls
{
    public static class MacCatalystDragDrop
    {
        static readonly ConditionalWeakTable<object, FileDropSession> details = new();

        /// <summary>The platform details of a drag of these files or folders over a drop target.</summary>
        public static PlatformDragEventArgs CreateDragArgs(params string[] paths) => Attach<PlatformDragEventArgs>(paths);

        /// <summary>The platform details of a drop of these files or folders.</summary>
        public static PlatformDropEventArgs CreateDropArgs(params string[] paths) => Attach<PlatformDropEventArgs>(paths);

        static T Attach<T>(string[] paths) where T : class
        {
            var args = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            details.Add(args, new FileDropSession(paths));
            return args;
        }

        extension(PlatformDragEventArgs args)
        {
            /// <summary>What is being dragged (null when the event did not come from a drag of items).</summary>
            public IUIDropSession DropSession => args != null && details.TryGetValue(args, out var d) ? d : null;

            /// <summary>What the drop would do, for the Mac to show while dragging; nothing shows it here.</summary>
            public void SetDropProposal(UIDropProposal proposal)
            {
            }
        }

        extension(PlatformDropEventArgs args)
        {
            /// <summary>What is dropped (null when the event did not come from a drop of items).</summary>
            public IUIDropSession DropSession => args != null && details.TryGetValue(args, out var d) ? d : null;
        }
    }
}
