/*
 * Groups six observable child configurations and relays their change notifications upward, so a
 * listener on the scene sees an edit inside a child as a scene-level event. The constructor hooks
 * each child's changing and changed events to two handlers. The handlers find, by reflection,
 * which property holds the sender and raise the event again under a dotted Property.Child name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace AldeZa.Models
{
    public partial class SceneConfig : ObservableObject
    {
        [ObservableProperty] private EnvMap envMap = new();
        [ObservableProperty] private SunSkyConfig sunSky = new();
        [ObservableProperty] private WebGlConfig webGl = new();
        [ObservableProperty] private ArVrConfig arVr = new();
        [ObservableProperty] private FogConfig fog = new();
        [ObservableProperty] private OverrideMaterialConfig overrideMaterial = new();

        public SceneConfig()
        {
            // change event forwarding
            EnvMap.PropertyChanging += ChildChanging;
            SunSky.PropertyChanging += ChildChanging;
            WebGl.PropertyChanging += ChildChanging;
            ArVr.PropertyChanging += ChildChanging;
            Fog.PropertyChanging += ChildChanging;
            OverrideMaterial.PropertyChanging += ChildChanging;

            EnvMap.PropertyChanged += ChildChanged;
            SunSky.PropertyChanged += ChildChanged;
            WebGl.PropertyChanged += ChildChanged;
            ArVr.PropertyChanged += ChildChanged;
            Fog.PropertyChanged += ChildChanged;
            OverrideMaterial.PropertyChanged += ChildChanged;
        }

        private void ChildChanging(object? sender, PropertyChangingEventArgs e)
        {
            // Matches by reference against each public property's current value, so a change to a
            // property named Color on the Fog child is raised as Fog.Color.
            var prop = GetType().GetProperties()
                .FirstOrDefault(p => p.GetValue(this) == sender);
            // A sender that no property currently holds is ignored, and no event is raised.
            if (prop is not null)
            {
                // A null child property name concatenates as empty, giving a name such as Fog.
                // with a trailing dot.
                var name = prop.Name + "." + e.PropertyName;
                OnPropertyChanging(new PropertyChangingEventArgs(name));
            }
        }

        private void ChildChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Mirrors ChildChanging for the after-change event, so listeners receive a before and
            // after pair under the same dotted name.
            var prop = GetType().GetProperties()
                .FirstOrDefault(p => p.GetValue(this) == sender);
            if (prop is not null)
            {
                var name = prop.Name + "." + e.PropertyName;
                OnPropertyChanged(new PropertyChangedEventArgs(name));
            }
        }
    }
}
