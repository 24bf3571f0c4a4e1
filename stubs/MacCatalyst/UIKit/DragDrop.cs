// Stand-in for Apple's UIKit drag and drop (UIDragItem, UIDropProposal, UIDropOperation, IUIDropSession),
// for building and running the Mac Catalyst code on Linux.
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
}
