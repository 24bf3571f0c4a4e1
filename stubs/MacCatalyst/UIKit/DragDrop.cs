// Stand-in for Apple's UIKit drag and drop (UIDragItem, UIDropProposal, UIDropOperation, IUIDropSession, and a
// view's drop interactions: UIView.AddInteraction, UIDropInteraction, IUIDropInteractionDelegate), for building
// and running the Mac Catalyst code on Linux. UIView.Drop plays the user dropping files on a view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;

namespace UIKit
{
    public enum UIDropOperation : ulong
    {
        Cancel = 0,
        Forbidden = 1,
        Copy = 2,
        Move = 3,
    }

    public class UIDropProposal : NSObject
    {
        public UIDropProposal(UIDropOperation operation) { Operation = operation; }
        public UIDropOperation Operation { get; }
    }

    public class UIDragItem : NSObject
    {
        public UIDragItem(NSItemProvider itemProvider) { ItemProvider = itemProvider; }
        public NSItemProvider ItemProvider { get; }
    }

    /// <summary>What is being dropped.</summary>
    public interface IUIDropSession
    {
        UIDragItem[] Items { get; }
    }

    /// <summary>A drop of files or folders that whoever plays the user makes (UIView.Drop, MAUI's drag and drop events).</summary>
    sealed class FileDropSession : IUIDropSession
    {
        public FileDropSession(string[] paths) =>
            Items = Array.ConvertAll(paths, p => new UIDragItem(new NSItemProvider(NSUrl.FromPath(p, Directory.Exists(p)))));
        public UIDragItem[] Items { get; }
    }

    /// <summary>Something a view does on its own when the user acts on it (here: a drop interaction).</summary>
    public interface IUIInteraction
    {
    }

    /// <summary>
    /// The delegate of a drop interaction. Its methods are all optional; UIKit finds the ones it implements by
    /// their Export selectors (dropInteraction:sessionDidUpdate:, dropInteraction:performDrop:), and so does this
    /// stand-in.
    /// </summary>
    public interface IUIDropInteractionDelegate
    {
    }

    /// <summary>Makes the view it is added to a drop target; its delegate decides and takes the drop.</summary>
    public class UIDropInteraction : NSObject, IUIInteraction
    {
        public UIDropInteraction(IUIDropInteractionDelegate @delegate) { Delegate = @delegate; }
        public IUIDropInteractionDelegate Delegate { get; }
    }

    public static class UIDropInteractionDelegate_Extensions
    {
        /// <summary>Hands the drop to the delegate's dropInteraction:performDrop:, if it implements it.</summary>
        public static void PerformDrop(this IUIDropInteractionDelegate This, UIDropInteraction interaction, IUIDropSession session) =>
            NSObject.SendExport(This, "dropInteraction:performDrop:", false, interaction, session);
    }

    public partial class UIView
    {
        readonly List<IUIInteraction> interactions = new();

        public IUIInteraction[] Interactions => interactions.ToArray();

        public void AddInteraction(IUIInteraction interaction) => interactions.Add(interaction);

        /// <summary>
        /// Plays the user dropping these files or folders on the view (test hook), as UIKit delivers a drop, on the
        /// main thread: the view's drop interactions are asked in turn what their delegate proposes
        /// (dropInteraction:sessionDidUpdate:, cancel when it does not say); the first that proposes copy or move
        /// takes the drop (dropInteraction:performDrop:). Returns whether one took it.
        /// </summary>
        public bool Drop(params string[] paths)
        {
            var session = new FileDropSession(paths);
            bool taken = false;
            MainLoop.Invoke(() =>
            {
                foreach (var interaction in interactions.OfType<UIDropInteraction>())
                {
                    var d = interaction.Delegate;
                    var proposal = NSObject.SendExport(d, "dropInteraction:sessionDidUpdate:", false, interaction, session) as UIDropProposal;
                    if (proposal?.Operation is not (UIDropOperation.Copy or UIDropOperation.Move)) continue;
                    d.PerformDrop(interaction, session);
                    taken = true;
                    break;
                }
            });
            return taken;
        }
    }
}
