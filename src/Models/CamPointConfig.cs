/*
 * Rolls change notifications from three child objects up into this object's own events, so
 * listeners see nested edits without subscribing to each child. The constructor hooks each child's
 * changing and changed events, and the handlers re-raise them under a dotted name such as
 * "TweenMeta.P". CameraPoint holds an identity, labels and tween data.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace AldeZa.Models
{
    public partial class CamPointConfig : ObservableObject
    {
        [ObservableProperty]
        public partial TweensImage TweenImage { get; set; } = new();

        [ObservableProperty]
        public partial TweensMeta TweenMeta { get; set; } = new();

        [ObservableProperty]
        public partial AdvConnectionData AdvConnectionData { get; set; } = new();

        public ObservableCollection<CameraPoint> AllTweens { get; } = new();

        public ObservableCollection<Connector> AllConnectors { get; } = new();

        /// <summary>
        /// Handlers attach only to the instances present at construction, so events from an object
        /// assigned to these properties later are not forwarded.
        /// </summary>
        public CamPointConfig()
        {
            // Listen for changes in child objects
            TweenImage.PropertyChanging += ChildChanging;
            TweenImage.PropertyChanged += ChildChanged;

            TweenMeta.PropertyChanging += ChildChanging;
            TweenMeta.PropertyChanged += ChildChanged;

            AdvConnectionData.PropertyChanging += ChildChanging;
            AdvConnectionData.PropertyChanged += ChildChanged;
        }

        private void ChildChanging(object? sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            // Determine which top-level property owns this child
            var propInfo = GetType().GetProperties()
                .FirstOrDefault(p => p.GetValue(this) == sender);

            if (propInfo != null)
            {
                var fullName = $"{propInfo.Name}.{e.PropertyName}";
                OnPropertyChanging(new System.ComponentModel.PropertyChangingEventArgs(fullName));
            }
        }

        private void ChildChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var propInfo = GetType().GetProperties()
                .FirstOrDefault(p => p.GetValue(this) == sender);

            if (propInfo != null)
            {
                var fullName = $"{propInfo.Name}.{e.PropertyName}";
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(fullName));
            }
        }
    }

    public class CameraPoint : ObservableObject
    {
        /// <summary>
        /// Each instance gets a fresh Guid; these are plain properties, so setting them raises no
        /// change event.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = string.Empty;
        public string Tooltip { get; set; } = string.Empty;

        public TweenIoData TweenIoData { get; set; } = new();
    }
}
