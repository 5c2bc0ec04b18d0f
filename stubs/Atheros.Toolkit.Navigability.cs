// Stand-in for the host application's navigation (Atheros.Toolkit.Navigability): the host finds
// views by these attributes, makes the model that a view names as its DataContext and tells it
// when it is navigated to and from.
using System;

namespace Atheros.Toolkit.Navigability
{
    /// <summary>
    /// Registers a view under a name, with the type of its model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewRegistrationAttribute : Attribute
    {
        public ViewRegistrationAttribute(string name, Type modelType = null)
        {
            Name = name;
            ModelType = modelType;
        }

        public string Name { get; }

        public Type ModelType { get; }
    }

    /// <summary>
    /// The places of the host where a view is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewTagsAttribute : Attribute
    {
        public ViewTagsAttribute(string[] tags)
        {
            Tags = tags;
        }

        public string[] Tags { get; }
    }

    /// <summary>
    /// Orders the views that share a place.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ViewSortHintAttribute : Attribute
    {
        public ViewSortHintAttribute(string hint)
        {
            Hint = hint;
        }

        public string Hint { get; }
    }

    /// <summary>
    /// A model told when its view is shown and left.
    /// </summary>
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>
    /// What the host passes with a navigation.
    /// </summary>
    public class NavigationContext
    {
    }
}
