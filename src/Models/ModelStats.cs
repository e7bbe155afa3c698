/*
 * Holds totals and name lists describing a loaded model for data binding, and forwards each list's
 * change event as a change notification for its matching count property.
 */
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public partial class ModelStats : ObservableObject
    {
        [ObservableProperty] private int _totalVertices;
        [ObservableProperty] private int _totalTriangles;
        [ObservableProperty] private int _totalObjects;
        [ObservableProperty] private int _totalPrimitives;
        
        /// <summary>
        /// The lists are get-only, so the handlers attached in the constructor stay on the same
        /// instances for the object's lifetime.
        /// </summary>
        public ObservableCollection<string> Animations { get; } = [];
        public ObservableCollection<string> Cameras { get; } = [];
        public ObservableCollection<string> AllMaterials { get; } = [];
        public ObservableCollection<string> ObjectTextures { get; } = [];

        // Count değişikliklerini bildirmek için
        public int AnimationsCount => Animations.Count;
        public int CamerasCount => Cameras.Count;
        public int AllMaterialsCount => AllMaterials.Count;
        public int ObjectTexturesCount => ObjectTextures.Count;

        public ModelStats()
        {
            // The count properties are computed, so without these handlers a bound view would not
            // refresh when an item is added, removed or cleared.
            Animations.CollectionChanged += (_, _) => OnPropertyChanged(nameof(AnimationsCount));
            Cameras.CollectionChanged += (_, _) => OnPropertyChanged(nameof(CamerasCount));
            AllMaterials.CollectionChanged += (_, _) => OnPropertyChanged(nameof(AllMaterialsCount));
            ObjectTextures.CollectionChanged += (_, _) => OnPropertyChanged(nameof(ObjectTexturesCount));
        }
    }
}
