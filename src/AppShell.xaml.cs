/*
 * Root navigation shell; its constructor loads the layout declared in its paired XAML.
 */
namespace zentaLio;

public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();
	}
}
