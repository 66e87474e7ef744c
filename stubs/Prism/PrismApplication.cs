// Stand-in for Prism (Prism: PrismApplication and the XAML namespace) because Prism is not served here.
using System.Windows;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Dialogs")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Navigation.Regions")]

namespace Prism;

/// <summary>Application base: builds the container, lets the app register its types, then shows the shell.</summary>
public abstract class PrismApplication : Application
{
    protected IContainerProvider Container { get; private set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var container = new PrismContainer();
        Container = container;
        ContainerLocator.SetContainer(container);
        RegisterTypes(container);
        var shell = CreateShell();
        if (shell is not null)
        {
            MainWindow = shell;
            shell.Show();
        }
    }

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
    protected abstract Window CreateShell();
}
