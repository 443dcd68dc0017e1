// Stand-in for Add-in Express (AddinExpress.MSO), with only the members the add-in calls: module base classes,
// command bar and ribbon controls and Excel events, plus the host side of what Office does with them
// (connecting a module to the Excel stand-in, clicking controls, raising events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    public enum ADXOfficeHostApp { ohaExcel = 1 }
    [Flags] public enum ADXRibbons { ribbonExcelWorkbook = 1 }

    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXExcelSheetBefore_EventHandler(object sender, ADXExcelSheetBeforeEventArgs e);

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public class ADXExcelSheetBeforeEventArgs : EventArgs
    {
        public ADXExcelSheetBeforeEventArgs(object sheet, object range) { Sheet = sheet; Range = range; }
        public object Sheet { get; }
        public object Range { get; }
    }

    // The COM add-in: menus, ribbon and events.
    public class ADXAddinModule : Component
    {
        public static ADXAddinModule CurrentInstance { get; private set; }
        public event EventHandler AddinInitialize, AddinBeginShutdown;
        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public virtual IContainer GetContainer() => null;
        public virtual void UninstallControls() { }
        public static void ADXRegister(Type t) => Register(t, true);
        public static void ADXUnregister(Type t) => Register(t, false);

        // Host side: Excel loading the add-in (it becomes COMAddIns.Item(progId).Object) and unloading it.
        public void Connect(_Application application)
        {
            HostApplication = application;
            CurrentInstance = this;
            application.COMAddIns.Add(ProgId(GetType()), this);
            AddinInitialize?.Invoke(this, EventArgs.Empty);
        }

        public void Disconnect() => AddinBeginShutdown?.Invoke(this, EventArgs.Empty);

        internal static string ProgId(Type t) => ((ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute)))?.Value ?? t.FullName;

        // The key Excel reads to load the add-in.
        internal static void Register(Type t, bool register)
        {
            var path = @"Software\Microsoft\Office\Excel\Addins\" + ProgId(t);
            if (!register) Registry.CurrentUser.DeleteSubKeyTree(path, false);
            else using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("FriendlyName", t.Name);
                key.SetValue("LoadBehavior", 3);
            }
        }
    }

    // The automation add-in, whose public methods are worksheet functions.
    public class ADXExcelAddinModule : Component
    {
        public object HostApplication { get; private set; }
        public static void ADXExcelAddinRegister(Type t) => ADXAddinModule.Register(t, true);
        public static void ADXExcelAddinUnregister(Type t) => ADXAddinModule.Register(t, false);

        // Host side: Excel loading the add-in among its automation add-ins, so that formulas call its methods.
        public void Connect(_Application application)
        {
            HostApplication = application;
            application.AddIns.Add(ADXAddinModule.ProgId(GetType()), this);
        }
    }

    public class ADXComponent : Component
    {
        public ADXComponent(IContainer container) { container?.Add(this); }
    }

    public class ADXCommandBar : ADXComponent
    {
        public ADXCommandBar(IContainer container) : base(container) { }
        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public ADXOfficeHostApp SupportedApp { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public List<ADXCommandBarControl> Controls { get; } = new List<ADXCommandBarControl>();

        // Host side: the bar's buttons as Office shows them, those of its popups included.
        public IEnumerable<ADXCommandBarButton> Buttons =>
            Controls.OfType<ADXCommandBarButton>().Concat(Controls.OfType<ADXCommandBarPopup>().SelectMany(x => x.Controls.OfType<ADXCommandBarButton>()));
    }

    public class ADXMainMenu : ADXCommandBar
    {
        public ADXMainMenu(IContainer container) : base(container) { }
    }

    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu(IContainer container) : base(container) { }
    }

    public class ADXCommandBarControl : ADXComponent
    {
        public ADXCommandBarControl(IContainer container) : base(container) { }
        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public string DescriptionText { get; set; }
        public int BeforeID { get; set; }
        public bool BeginGroup { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public Color ImageTransparentColor { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container) { }
        public List<ADXCommandBarControl> Controls { get; } = new List<ADXCommandBarControl>();
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        public ADXCommandBarButton(IContainer container) : base(container) { }
        public event ADXClick_EventHandler Click;

        // Host side: the user clicking the button.
        public void PerformClick() => Click?.Invoke(this);
    }

    public class ADXRibbonControl : ADXComponent
    {
        public ADXRibbonControl(IContainer container) : base(container) { }
        public string Id { get; set; }
        public string Caption { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public Color ImageTransparentColor { get; set; }
    }

    public class ADXRibbonTab : ADXRibbonControl
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
        public List<ADXRibbonControl> Controls { get; } = new List<ADXRibbonControl>();

        // Host side: the tab's buttons, group by group.
        public IEnumerable<ADXRibbonButton> Buttons => Controls.OfType<ADXRibbonGroup>().SelectMany(x => x.Controls).OfType<ADXRibbonButton>();
    }

    public class ADXRibbonGroup : ADXRibbonControl
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
        public List<ADXRibbonControl> Controls { get; } = new List<ADXRibbonControl>();
    }

    public class ADXRibbonSeparator : ADXRibbonControl
    {
        public ADXRibbonSeparator(IContainer container) : base(container) { }
    }

    public class ADXRibbonButton : ADXRibbonControl, IRibbonControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }
        public event ADXRibbonOnAction_EventHandler OnClick;

        // Host side: the user clicking the button.
        public void PerformClick() => OnClick?.Invoke(this, this, false);
    }

    public class ADXExcelAppEvents : ADXComponent
    {
        public ADXExcelAppEvents(IContainer container) : base(container) { }
        public event ADXExcelSheetBefore_EventHandler SheetBeforeRightClick;

        // Host side: Excel about to show the cell context menu for a right-click on target in sheet.
        public void RaiseSheetBeforeRightClick(object sheet, object target) =>
            SheetBeforeRightClick?.Invoke(this, new ADXExcelSheetBeforeEventArgs(sheet, target));
    }
}
