namespace Telerik.Windows.Controls { public class X {} }
