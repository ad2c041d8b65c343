/*
 * Content page whose layout is defined entirely in its XAML.
 */
using Microsoft.Maui.Controls;

namespace IxdeTo;

public partial class MainPage : global::Microsoft.Maui.Controls.ContentPage
{
    public MainPage()
    {
        this.InitializeComponent();
    }
}
