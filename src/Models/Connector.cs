/*
 * Connector holds an id, a name and an AdvConnection. Its Children property builds a list from the
 * selections stored in that AdvConnection each time it is read. Setters on both classes are plain
 * auto-properties, so changing them raises no PropertyChanged events.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Material.Icons;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace AldeZa.Models {
    public class Connector : ObservableObject {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Returns the texture name, then the camera point name, then the animation, skipping any
        /// that are unset. For example, with no texture, a camera point and animation "Walk", it
        /// yields the camera name and then "Walk".
        /// </summary>
        public IEnumerable<object> Children {
            get {
                if (AdvConnection.SelectedTexture != null) {
                    yield return AdvConnection.SelectedTexture.Features.NiceName;
                }

                if (AdvConnection.SelectedCameraPoint != null) {
                    yield return AdvConnection.SelectedCameraPoint.Name;
                }

                // An animation that is null or empty counts as unset.
                if (!string.IsNullOrEmpty(AdvConnection.SelectedAnimation)) {
                    yield return AdvConnection.SelectedAnimation;
                }
            }
        }
        public AdvConnection AdvConnection { get; set; } = new AdvConnection();
    }

    public class AdvConnection : ObservableObject {
        public string SelectedAnimation { get; set; } = string.Empty;
        public AssignedTexture SelectedTexture { get; set; }
        public CameraPoint SelectedCameraPoint { get; set; }
    }
}
