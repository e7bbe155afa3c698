/*
 * Models a scene as a tree in which a root holds objects, objects hold primitives and primitives
 * hold materials, each level kept in an observable collection so bound views see items added or
 * removed.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public class SceneRoot : ObservableObject
    {
        /// <summary>
        /// Name is a plain auto-property, so assigning it raises no PropertyChanged despite the
        /// ObservableObject base.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// The collection is get-only, so its instance stays fixed; fill or clear it rather than
        /// replacing it.
        /// </summary>
        public ObservableCollection<SceneObject> Objects { get; } = new();
        public ModelStats Stats { get; } = new();
    }

    public class SceneObject : ObservableObject, ISceneNode
    {
        public string Name { get; set; } = string.Empty;
        public ObservableCollection<Primitive3D> Primitives { get; } = new();
    }

    public class Primitive3D : ObservableObject, ISceneNode
    {
        public string Name { get; set; } = string.Empty;
        public ObservableCollection<Material3D> Materials { get; } = new();
    }

    public class Material3D : ObservableObject, ISceneNode
    {
        public string Name { get; set; } = string.Empty;
    }
}
