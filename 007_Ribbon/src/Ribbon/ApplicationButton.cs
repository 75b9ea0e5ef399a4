using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ribbon.Ribbon
{
  /// <summary>
  /// The application button; its items (ApplicationMenuButton, ApplicationMenuBottomButton) show in a popup.
  /// </summary>
  public class ApplicationButton : ItemsControl
  {
    static ApplicationButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationButton), new FrameworkPropertyMetadata(typeof(ApplicationButton)));
    }

    /// <summary>
    /// The menu popup, template part PART_Popup.
    /// </summary>
    public Popup AppButtonPopup { get; private set; }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      AppButtonPopup = GetTemplateChild("PART_Popup") as Popup;
    }

    public void ClosePopup()
    {
      AppButtonPopup.IsOpen = false;
    }

    /// <summary>
    /// Closes the menu at once; the plain theme has no closing animation to skip, so this is ClosePopup.
    /// </summary>
    public void ClosePopupQuick()
    {
      ClosePopup();
    }
  }

  /// <summary>
  /// Entry of the application menu; a click closes the menu before its handlers run.
  /// </summary>
  public class ApplicationMenuButton : RibbonButton
  {
    static ApplicationMenuButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationMenuButton), new FrameworkPropertyMetadata(typeof(ApplicationMenuButton)));
    }

    protected override void OnClick()
    {
      (ItemsControl.ItemsControlFromItemContainer(this) as ApplicationButton)?.ClosePopup();
      base.OnClick();
    }
  }

  /// <summary>
  /// Button at the bottom of the application menu (e.g. Beenden); a click closes the menu before its handlers run.
  /// </summary>
  public class ApplicationMenuBottomButton : Button
  {
    static ApplicationMenuBottomButton()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ApplicationMenuBottomButton), new FrameworkPropertyMetadata(typeof(ApplicationMenuBottomButton)));
    }

    protected override void OnClick()
    {
      (ItemsControl.ItemsControlFromItemContainer(this) as ApplicationButton)?.ClosePopup();
      base.OnClick();
    }
  }
}
