/*
 * Starts the app by loading its resources and opening one window titled TempleTour that shows
 * MapPage.
 */
#nullable enable
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace TempleTour;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState) =>
        new(new MapPage()) { Title = "TempleTour" };
}
