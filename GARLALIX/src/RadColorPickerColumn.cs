/*
 * Defines a Telerik grid column that shows a bound color as a tinted glyph and edits it with a
 * color picker. Three palette dependency properties, null by default, are handed to each picker
 * the column creates and carried over when the column is copied. While a cell is being edited,
 * focusing the picker opens its drop-down. Picking a color writes it through a two-way binding and
 * commits the cell edit at once.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
namespace GARLALIX {
  public class RadColorPickerColumn : GridViewBoundColumnBase {
    public static readonly DependencyProperty MainPaletteProperty = DependencyProperty.Register("MainPalette", typeof(ColorPreset), typeof(RadColorPickerColumn), new PropertyMetadata(null));
    public static readonly DependencyProperty HeaderPaletteProperty = DependencyProperty.Register("HeaderPalette", typeof(ColorPreset), typeof(RadColorPickerColumn), new PropertyMetadata(null));
    public static readonly DependencyProperty StandardPaletteProperty = DependencyProperty.Register("StandardPalette", typeof(ColorPreset), typeof(RadColorPickerColumn), new PropertyMetadata(null));
    #region Properties

    public ColorPreset MainPalette {
      get { return (ColorPreset)this.GetValue(MainPaletteProperty); }
      set { this.SetValue(MainPaletteProperty, value); }
    }
    public ColorPreset HeaderPalette {
      get { return (ColorPreset)this.GetValue(HeaderPaletteProperty); }
      set { this.SetValue(HeaderPaletteProperty, value); }
    }
    public ColorPreset StandardPalette {
      get { return (ColorPreset)this.GetValue(StandardPaletteProperty); }
      set { this.SetValue(StandardPaletteProperty, value); }
    }
    #endregion Properties


    public RadColorPickerColumn() { }

    /// <summary>
    /// Binds the glyph's Foreground to the column's data member through ColorToBrushConverter.
    /// OneTime means the brush is read when the cell element is built and isn't refreshed by later
    /// property changes.
    /// </summary>
    public override FrameworkElement CreateCellElement(Telerik.Windows.Controls.GridView.GridViewCell cell, object dataItem) {
      ColorToBrushConverter converter = new ColorToBrushConverter();
      RadGlyph img = new RadGlyph() {
        Glyph = "\xE801",
        Foreground = Brushes.LightGray,
        FontSize = 20
      };
      Binding binding = new Binding(DataMemberBinding.Path.Path) {
        Mode = BindingMode.OneTime,
        Converter = converter
      };
      img.SetBinding(RadGlyph.ForegroundProperty, binding);
      return img;
    }
    public override FrameworkElement CreateCellEditElement(Telerik.Windows.Controls.GridView.GridViewCell cell, object dataItem) {
      RadColorPicker element = new RadColorPicker();
      element.GotFocus += new RoutedEventHandler(this.CellEditElement_GotFocus);
      element.SelectedColorChanged += new System.EventHandler(this.CellEditElement_SelectedColorChanged);
      // Marks SelectedColor as the picker property the column's editing works against.
      this.BindingTarget = RadColorPicker.SelectedColorProperty;
      element.MainPalette = this.MainPalette;
      element.HeaderPalette = this.HeaderPalette;
      element.StandardPalette = this.StandardPalette;
      Binding valueBinding = this.CreateValueBinding();
      element.SetBinding(RadColorPicker.SelectedColorProperty, valueBinding);
      return element;
    }

    /// <summary>
    /// Commits only when the picker has a selected item, which ends the edit right after a pick. If
    /// the picker isn't inside a cell, ParentOfType yields null and nothing happens.
    /// </summary>
    private void CellEditElement_SelectedColorChanged(object sender, System.EventArgs e) {
      if ((sender as RadColorPicker).SelectedItem != null)
        (sender as RadColorPicker).ParentOfType<GridViewCell>()?.CommitEdit();
    }
    private void CellEditElement_GotFocus(object sender, RoutedEventArgs e) {
      (sender as RadColorPicker).IsDropDownOpen = true;
    }

    /// <summary>
    /// Two-way with a PropertyChanged trigger, so each color change reaches the data item
    /// immediately. ValidatesOnExceptions turns an exception thrown by the item's setter into a
    /// validation error on the cell.
    /// </summary>
    private Binding CreateValueBinding() {
      Binding valueBinding = new Binding() {
        Mode = BindingMode.TwoWay,
        NotifyOnValidationError = true,
        ValidatesOnExceptions = true,
        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        Path = new PropertyPath(this.DataMemberBinding.Path.Path)
      };
      return valueBinding;
    }

    /// <summary>
    /// Base copying runs first. The palettes are copied only when source is also a
    /// RadColorPickerColumn; otherwise they keep their current values.
    /// </summary>
    public override void CopyPropertiesFrom(GridViewColumn source) {
      base.CopyPropertiesFrom(source);
      if (source is RadColorPickerColumn s) {
        this.MainPalette = s.MainPalette;
        this.HeaderPalette = s.HeaderPalette;
        this.StandardPalette = s.StandardPalette;
      }
    }

  }
}
