/*
 * Holds seven observable label strings for scene statistics, each starting as a caption ending in
 * a colon and a space; the generated properties raise change notifications whenever a label text
 * is replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models
{
    public partial class SceneStats : ObservableObject
    {
        [ObservableProperty]
        private string labelSceneImgGroups = "Mat. Groups: ";
        [ObservableProperty]
        private string labelSceneSwapGroups = "Rep. Groups: ";
        [ObservableProperty]
        private string labelSceneImg = "Images: ";
        [ObservableProperty]
        private string labelSceneCam = "Camera: ";
        [ObservableProperty]
        private string labelSceneControls = "Controls: ";
        [ObservableProperty]
        private string labelSceneCamPoi = "Camera Views: ";
        [ObservableProperty]
        private string labelSceneLights = "Lights: ";

    }
}
