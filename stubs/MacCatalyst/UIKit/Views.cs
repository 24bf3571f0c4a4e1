// Stand-in for Apple's UIKit views (UIView, UIWindow, UIControl, UIButton, UITextField, UIAlertView), for
// building and running the Mac Catalyst code on Linux. Nothing is drawn: a view only keeps its state.
using System;
using CoreGraphics;

namespace UIKit
{
    public partial class UIView : UIResponder
    {
        public UIView() { }
        public UIView(CGRect frame) { Frame = frame; }

        public CGRect Frame { get; set; }
        public bool Hidden { get; set; }
        public UIView[] Subviews => Array.Empty<UIView>();
    }

    public class UIWindow : UIView
    {
    }

    public class UIControl : UIView
    {
    }

    public class UIButton : UIControl
    {
    }

    public class UITextField : UIControl
    {
    }

    /// <summary>An alert; Show only marks it shown, as there is no screen.</summary>
    public class UIAlertView : UIView
    {
        public bool Visible { get; private set; }

        public void Show() => Visible = true;
    }
}
