// Stand-in for Prism (Prism.Navigation: IDestructible, NavigationParameters) because Prism is not served here.
using Prism.Common;

namespace Prism.Navigation;

/// <summary>Implemented by views or view models that release resources when a dialog or region discards them.</summary>
public interface IDestructible
{
    void Destroy();
}

/// <summary>Parameters handed to the navigation target's OnNavigatedTo.</summary>
public class NavigationParameters : ParametersBase { }
