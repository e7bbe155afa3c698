/*
 * Holds camera settings as observable values with starting defaults; the toolkit's source
 * generator turns each [ObservableProperty] field into a public property (camFOV becomes CamFOV)
 * that raises change notifications when set, so bindings see edits.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AldeZa.Models;

public partial class CameraConfig : ObservableObject
{
    [ObservableProperty]
    private int camType;

    [ObservableProperty]
    private double camFOV = 50;

    [ObservableProperty]
    private double camZoom = 1;

    [ObservableProperty]
    private double camNear = 0.1;

    [ObservableProperty]
    private double camFar = 2000;

    [ObservableProperty]
    private bool camUseAspect;

    [ObservableProperty]
    private double camCustomAspect = 1;

    [ObservableProperty]
    private double cam3dFocus=10;

    [ObservableProperty]
    private double camEyeSep = 0.064;

    [ObservableProperty]
    private int cam3dEffType;

    [ObservableProperty]
    private double camOrthoZoom = 1;

    [ObservableProperty]
    private double camOrthoNear = 0.1;

    [ObservableProperty]
    private double camOrthoFar = 2000;

    [ObservableProperty]
    private bool camUseCustomFrustum;

    [ObservableProperty]
    private double camOrtoCustomFrustum = 1;

    /// <summary>
    /// Kept as text, not numbers: four comma-separated expressions written against the container's
    /// width and height, left unevaluated here.
    /// </summary>
    [ObservableProperty]
    private string? camOrtoFrustum = "container.offsetWidth / -2, container.offsetWidth / 2, container.offsetHeight / 2, container.offsetHeight / -2";

    [ObservableProperty]
    private double camPosX =1;

    [ObservableProperty]
    private double camPosY = 1;

    [ObservableProperty]
    private double camPosZ =10;

    /// <summary>
    /// Defaults to true, with the target at the origin while the camera starts at (1, 1, 10).
    /// </summary>
    [ObservableProperty]
    private bool useCamTarget = true;

    [ObservableProperty]
    private double camTargetPosX =0;

    [ObservableProperty]
    private double camTargetPosY=0;

    [ObservableProperty]
    private double camTargetPosZ = 0;

    [ObservableProperty]
    private bool camLookAt;


}
