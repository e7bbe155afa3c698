/*
 * Gathers the post-processing settings (outline, bloom, ambient occlusion and anti-aliasing) into
 * one observable object and passes their change notifications up to its own listeners. The
 * constructor subscribes to the four child objects that exist at construction. Each handler uses
 * reflection to find which property of this class holds the sender, then raises the event again
 * under a dotted name. A single listener on the composer therefore sees every nested edit without
 * subscribing to each child.
 */
using Avalonia.OpenGL;
using CommunityToolkit.Mvvm.ComponentModel;
using AldeZa.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace AldeZa.Models
{
    public partial class Composer : ObservableObject
    {
        [ObservableProperty] public partial bool EnablePostProcessing { get; set; }
        [ObservableProperty] public partial double OverlayColorMultiply { get; set; } = 1;

        [ObservableProperty] public partial List<string> Order { get; set; } = [];

        [ObservableProperty] public partial OutlineSettings Outline { get; set; } = new OutlineSettings();

        [ObservableProperty] public partial BloomSettings Bloom { get; set; } = new BloomSettings();

        [ObservableProperty] public partial AmbientOcclusionSettings AO { get; set; } = new AmbientOcclusionSettings();

        [ObservableProperty] public partial AntiAliasingSettings AA { get; set; } = new AntiAliasingSettings();

        public Composer()
        {
            // Each child is hooked to both the changing and the changed event, so listeners get
            // before and after notices for nested edits.
            Outline.PropertyChanging += ChildChanging;
            Bloom.PropertyChanging += ChildChanging;
            AO.PropertyChanging += ChildChanging;
            AA.PropertyChanging += ChildChanging;

            Outline.PropertyChanged += ChildChanged;
            Bloom.PropertyChanged += ChildChanged;
            AO.PropertyChanged += ChildChanged;
            AA.PropertyChanged += ChildChanged;
        }

        private void ChildChanging(object sender, PropertyChangingEventArgs e)
        {
            // Compares the current value of each public property with the sender by reference, and
            // the first match supplies the prefix; a sender that no property holds is ignored.
            var child = GetType().GetProperties().FirstOrDefault(p => p.GetValue(this) == sender);
            if (child != null)
            {
                var fullName = $"{child.Name}.{e.PropertyName}";
                OnPropertyChanging(new PropertyChangingEventArgs(fullName));
            }
        }

        private void ChildChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same lookup as ChildChanging; for example, AO raising UseAO becomes a
            // PropertyChanged for "AO.UseAO" on the composer.
            var child = GetType().GetProperties().FirstOrDefault(p => p.GetValue(this) == sender);
            if (child != null)
            {
                var fullName = $"{child.Name}.{e.PropertyName}";
                OnPropertyChanged(new PropertyChangedEventArgs(fullName));
            }
        }
    }
}
