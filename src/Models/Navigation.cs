/*
 * Holds navigation settings (a control type, a drag flag and Orbit, Trackball and Arcball objects)
 * and re-raises each child's changing and changed events as its own under a dotted name, so
 * listeners on this object also hear nested edits.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;


namespace AldeZa.Models
{
    public partial class Navigation : ObservableObject
    {
        [ObservableProperty]
        private	string _SelectedControlType = "Select Control Type";
        [ObservableProperty]
        private Orbit _Orbit = new Orbit();
        [ObservableProperty]
        private Trackball _Trackball = new Trackball();     
        [ObservableProperty]
        private Arcball _Arcball = new Arcball();     
        [ObservableProperty]
        private bool _UseDragControls = false;   
        

        /// <summary>
        /// Subscribes only to the three instances made by the field initializers; an object
        /// assigned later through a generated setter is not hooked up.
        /// </summary>
        public Navigation()            
        {

                Orbit.PropertyChanging += ChildChanging;
                Trackball.PropertyChanging += ChildChanging;
                Arcball.PropertyChanging += ChildChanging;

                Orbit.PropertyChanged += ChildChanged;
                Trackball.PropertyChanged += ChildChanged;
                Arcball.PropertyChanged += ChildChanged;

         
            
        }

        void ChildChanging(object? sender, PropertyChangingEventArgs e)
        {
            // Finds which public property holds the sender by reference comparison, reading every
            // property through reflection on each event.
            var property = GetType()
                .GetProperties()
                .FirstOrDefault(p => p.GetValue(this) == sender);

            // A sender that no property holds any more is ignored.
            if (property != null)
            {
                // A change to Arcball's property named X becomes "Arcball.X".
                var name = $"{property.Name}.{e.PropertyName}";
                OnPropertyChanging(new PropertyChangingEventArgs(name));
            }
        }
        void ChildChanged(object? sender, PropertyChangedEventArgs e)
        {
            var property = GetType()
                .GetProperties()
                .FirstOrDefault(p => p.GetValue(this) == sender);

            if (property != null)
            {
                var name = $"{property.Name}.{e.PropertyName}";
                OnPropertyChanged(new PropertyChangedEventArgs(name));
            }
        }
    }
}
