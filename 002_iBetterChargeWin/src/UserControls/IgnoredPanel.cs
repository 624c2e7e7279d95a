/*
 * Hosts the Ignored tab's panel, building its content from the designer-generated
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Application = System.Windows.Application;

namespace iBetterChargeWin.UserControls
{
	public sealed partial class IgnoredPanel : ContentPanelBase
	{
		public IgnoredPanel() : base()
		{
			InitializeComponent();
		}
	}
}
