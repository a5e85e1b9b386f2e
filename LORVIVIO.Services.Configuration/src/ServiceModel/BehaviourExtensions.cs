using System.Reflection;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

namespace LORVIVIO.Services.Configuration.ServiceModel
{

/// <summary>
/// Behavior extensions for service hosts. 
/// </summary>
public static class BehaviourExtensions
{

    /// <summary>
    /// Creates an extension behavior.
    /// </summary>
    /// <param name="extensionElement">The extension element that can used to create the behaviour.</param>
    /// <returns>The created behavior.</returns>
    public static object CreateBehavior(
        this BehaviorExtensionElement extensionElement)
    {
        // The element's CreateBehavior method is protected, so reflection is the only way to call
        // it from outside the element. It takes no arguments, hence the empty argument array.
        MethodInfo createMethodInfo =
            extensionElement.GetType().GetMethod(
                "CreateBehavior", BindingFlags.NonPublic | BindingFlags.Instance);
        return createMethodInfo.Invoke(extensionElement, new object[0]);
    }

}

} // LORVIVIO.Services.Configuration.ServiceModel namespace
