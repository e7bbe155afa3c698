using System.Text;
using AldeZa.Helpers;

namespace AldeZa.Services;

/// <summary>
/// Represents a camera creator that can create cameras for a project.
/// </summary>
public class CameraCreator : ICameraCreator
{
	private readonly IProjectCreator _projectCreator;
	private readonly IHtmlCreator _htmlCreator;
	private readonly AppState _appState;

	/// <summary>
	/// Initializes a new instance of the <see cref="CameraCreator "/> class.
	/// </summary>
	/// <param name="htmlCreator">interface for html service</param>
	public CameraCreator(AppState appState, IProjectCreator projectCreator, IHtmlCreator htmlCreator)
	{
		_appState = appState;
		_projectCreator = projectCreator;
		_htmlCreator = htmlCreator;
	}

	/// <summary>
	/// These fields are shared state between calls. main holds the three.js core classes added by
	/// SetCamera, and jsm holds the effect classes added by Set3dEffect. Both are cleared at the
	/// start of their own generator, so they are only valid for the current update.
	/// </summary>
	string sceneWrite = string.Empty;
	string tempString = string.Empty;
	List<string> main = [];
	List<string> jsm = [];

	/// <summary>
	/// Creates the camera.
	/// </summary>
	/// <returns>Complete string of the camera configuration</returns>
	public string CreateCamera()
	{
		// The markers are part of the returned text, so the replacement keeps them in place for
		// the next update.
		sceneWrite = "/*! START_CAMERA */";
		sceneWrite += SetCamera();
		sceneWrite += "/*! END_CAMERA */";

		return sceneWrite;
	}
	/// <summary>
	/// Updates the scene camera.
	/// </summary>
	public async Task UpdateSceneCameraAsync()
	{
		// Without a project path there are no script files to edit, so the update stops after
		// informing the user.
		if (string.IsNullOrEmpty(_projectCreator.CurrentProject.FullPath))
		{
			await DialogHelper.ShowMessage("Please create project first.", "Project not created");
			return;
		}

		//If camera is not set, set it to perspective camera
		if (_appState.CurrentCameraConfig.CamType < 0)
		{
			_appState.CurrentCameraConfig.CamType = 0;
			await DialogHelper.ShowMessage("Camera type is set to perspective camera.", "Camera not selected");
		}

		// The entries are evaluated in order. CreateCamera fills main and Set3dEffect fills jsm,
		// and WriteModuleImports reads both lists afterwards. Moving the imports entry above
		// either of them would write the imports of the previous run.
		List<(string BeginSeq, string EndSeq, string replace)> cameraFileReplacements = new()
		{
			("/*! START_CAMERA */", "/*! END_CAMERA */", CreateCamera()),
			("/*! START_3D_EFFECT */", "/*! END_3D_EFFECT */", Set3dEffect()),
			("/*! IMPORTS_START */", "/*! IMPORTS_END */", WriteModuleImports()),
		};

		List<(string BeginSeq, string EndSeq, string replace)> mainAppFileReplacements = new()
		{
			("/*! START_CAMERA */", "/*! END_CAMERA */", SetCameraMainImport()),
			("/*! START_CAMERA_TARGET */", "/*! END_CAMERA_TARGET */", SetCamTarget()),
			("/*! START_ALIGN_CAMERAS */", "/*! END_ALIGN_CAMERAS */", AlignCameras()),
			("/*! START_3D_EFFECT */", "/*! END_3D_EFFECT */", SetEffectMainImport()),
			("/*! START_ALL_MAIN_IMPORTS */", "/*! END_ALL_MAIN_IMPORTS */", _htmlCreator.WriteMainImports()),
		};

		(string[] fileNames, List<(string BeginSeq, string EndSeq, string replace)> replacements)[] files =
		[
				(["js", "App", "camera.js"], cameraFileReplacements),
				(["js", "MainApp.js"], mainAppFileReplacements),
		];

		foreach (var file in files)
		{
			var (fileNames, replacements) = file;
			await _htmlCreator.EditHTMLBatch(replacements, fileNames);
		}

		// This runs after the batch edits so that it acts on the MainApp.js content just written.
		await Set3dEffToWork();

		//Clean up the files
		await _htmlCreator.CleanFileWhiteSpace(["js", "App", "camera.js"]);
		await _htmlCreator.CleanFileWhiteSpace(["js", "MainApp.js"]);

		// This assumes SceneStats has already been created for the current project.
		_appState.CurrentProjectConfig.SceneStats!.LabelSceneCam = "Camera: " + GetCameraType();
	}

	/// <summary>
	/// Sets the camera.
	/// </summary>
	/// <returns>Selected camera configuration</returns>
	private string SetCamera()
	{
		var camSelected = _appState.CurrentCameraConfig;

		main.Clear();
		StringBuilder bld = new();
		switch (camSelected.CamType)
		{
			// Types 0 and 1 generate the same perspective camera. An unknown type generates no
			// camera and leaves main empty, so no three import is written.
			case 0:
			case 1:
				bld.AppendLine($"let camera = new PerspectiveCamera( {camSelected.CamFOV.DtoJs()}, {SetAspect()}, {camSelected.CamNear.DtoJs()}, {camSelected.CamFar.DtoJs()} );");
				bld.AppendLine($"camera.position.set( {camSelected.CamPosX.DtoJs()}, {camSelected.CamPosY.DtoJs()}, {camSelected.CamPosZ.DtoJs()} );");
				bld.AppendLine($"camera.zoom = {camSelected.CamZoom.DtoJs()};");
				bld.AppendLine($"camera.updateProjectionMatrix();");
				bld.AppendLine($"cameras.push(camera);");

				main.Add("PerspectiveCamera");

				break;
			case 2:
				// SetFrustum's default branch emits the names containerWidth and containerHeight,
				// so they must be declared before the OrthographicCamera line.
				bld.AppendLine($"let containerWidth = container.offsetWidth;");
				bld.AppendLine($"let containerHeight = container.offsetHeight;");
				bld.AppendLine($"let camera = new OrthographicCamera( {SetFrustum()}, {camSelected.CamOrthoNear.DtoJs()}, {camSelected.CamOrthoFar.DtoJs()} );");
				bld.AppendLine($"camera.position.set( {camSelected.CamPosX.DtoJs()}, {camSelected.CamPosY.DtoJs()}, {camSelected.CamPosZ.DtoJs()} );");
				bld.AppendLine($"camera.zoom = {camSelected.CamOrthoZoom.DtoJs()};");
				bld.AppendLine($"camera.updateProjectionMatrix();");
				bld.AppendLine($"cameras.push(camera);");

				main.Add("OrthographicCamera");

				break;
			case 3:
				bld.AppendLine($"let containerWidth = container.offsetWidth;");
				bld.AppendLine($"let containerHeight = container.offsetHeight;");
				bld.AppendLine($"let cameraPerspective, cameraOrtho;");

				//perspective camera
				bld.AppendLine($"cameraPerspective = new PerspectiveCamera( {camSelected.CamFOV.DtoJs()}, {SetAspect()}, {camSelected.CamNear.DtoJs()}, {camSelected.CamFar.DtoJs()} );");
				bld.AppendLine($"cameraPerspective.position.set( {camSelected.CamPosX.DtoJs()}, {camSelected.CamPosY.DtoJs()}, {camSelected.CamPosZ.DtoJs()} );");
				bld.AppendLine($"cameraPerspective.zoom = {camSelected.CamZoom.DtoJs()};");
				bld.AppendLine($"cameraPerspective.updateProjectionMatrix();");
				bld.AppendLine($"cameras.push(cameraPerspective);");

				//orthographic camera
				bld.AppendLine($"cameraOrtho = new OrthographicCamera( {SetFrustum()}, {camSelected.CamOrthoNear.DtoJs()}, {camSelected.CamOrthoFar.DtoJs()} );");
				bld.AppendLine($"cameraOrtho.position.set( {camSelected.CamPosX.DtoJs()}, {camSelected.CamPosY.DtoJs()}, {camSelected.CamPosZ.DtoJs()} );");
				bld.AppendLine($"cameraOrtho.zoom = {camSelected.CamOrthoZoom.DtoJs()};");
				bld.AppendLine($"cameraOrtho.updateProjectionMatrix();");
				bld.AppendLine($"cameras.push(cameraOrtho);");

				main.Add("PerspectiveCamera");
				main.Add("OrthographicCamera");

				break;
			case 4:
				bld.AppendLine($"let camera = new PerspectiveCamera( {camSelected.CamFOV.DtoJs()}, {SetAspect()}, {camSelected.CamNear.DtoJs()}, {camSelected.CamFar.DtoJs()} );");
				bld.AppendLine($"camera.position.set( {camSelected.CamPosX.DtoJs()}, {camSelected.CamPosY.DtoJs()}, {camSelected.CamPosZ.DtoJs()} );");
				bld.AppendLine($"camera.eyeSep = {camSelected.CamEyeSep.DtoJs()} ;");
				bld.AppendLine($"camera.focus = {camSelected.Cam3dFocus.DtoJs()} ;");
				bld.AppendLine($"cameras.push(camera);");

				main.Add("PerspectiveCamera");

				break;
		}
		tempString = bld.ToString();
		return tempString;
	}
	/// <summary>
	/// Sets the main import ref for the app
	/// </summary>
	public string SetCameraMainImport()
	{
		// TryAdd keeps the first entry stored under "Camera", so repeated updates do not duplicate
		// the import.
		_appState.AllMainAppImports.TryAdd("Camera", "import { createCamera } from './App/camera.js';");


		var camSelected = _appState.CurrentCameraConfig;

		StringBuilder bld = new();
		bld.AppendLine("/*! START_CAMERA */");

		if (camSelected.CamType == 3)
		{
			// The combined camera returns two cameras. The 'o' and 'p' keys switch between them
			// through setOrthographic and setPerspective.
			bld.AppendLine("\r\n    const [cameraPerspective, cameraOrtho] = createCamera(this.camAspect, this.container);\r\n    this.camera = this.cameraPerspective = cameraPerspective;\r\n    this.cameraOrtho = cameraOrtho;\r\n");

			bld.AppendLine("\r\n document.addEventListener( 'keydown', (e) => {\r\n     switch( e.key ) {\r\n      case 'o': /*O for Ortho Camera*/\r\n       this.setOrthographic();\r\n       break;\r\n      case 'p': /*P for Perspective Camera*/\r\n       this.setPerspective();\r\n       break;\r\n     }\r\n });");
		}
		else
		{
			// Every other type pushes a single camera, so only the first element is used.
			bld.AppendLine("this.camera = createCamera(this.camAspect, this.container)[0];");

		}

		bld.AppendLine("/*! END_CAMERA */");
		sceneWrite = bld.ToString();

		//Return overall function as string
		return sceneWrite;
	}

	/// <summary>
	/// Set main app import for 3d effect
	/// </summary>
	/// <returns>3d Effect configuration</returns>
	public string SetEffectMainImport()
	{
		var camSelected = _appState.CurrentCameraConfig;

		StringBuilder bld = new();
		bld.AppendLine("/*! START_3D_EFFECT */");

		if (camSelected.CamType == 4)
		{
			_appState.AllMainAppImports.TryAdd("CameraEffects", "import { create3dEffects } from './App/camera.js';");
			bld.AppendLine("this.effect = create3dEffects(this.container, this.renderer);");
		}
		else
		{
			// The import is removed when the camera is not stereo, so switching away from stereo
			// drops it.
			_appState.AllMainAppImports.Remove("CameraEffects");
		}

		bld.Append("/*! END_3D_EFFECT */");
		sceneWrite = bld.ToString();

		//Return overall function as string
		return sceneWrite;
	}
	/// <summary>
	/// set aspect ratio for camera
	/// </summary>
	/// <returns>Aspect ratio for camera</returns>
	private string SetAspect()
	{
		var camSelected = _appState.CurrentCameraConfig;


		// When no custom aspect is set, the identifier camAspect is emitted instead of a number.
		// It must be in scope in the generated code, which receives it from
		// createCamera(this.camAspect, this.container).
		if (camSelected.CamUseAspect == false)
		{
			return "camAspect";
		}
		else
		{
			return camSelected.CamCustomAspect.DtoJs();
		}
	}

	/// <summary>
	/// set frustum for orthographic camera
	/// </summary>
	/// <returns>Frustum settings for orthographic camera</returns>
	/// <remarks>
	/// <br/>
	/// Use this method to set the frustum for orthographic camera. It uses container width by default if not set accordingly.
	/// </remarks>
	private string SetFrustum()
	{
		var camSelected = _appState.CurrentCameraConfig;

		// This uses the container size in pixels. An 800 x 600 container gives -400, 400, 300,
		// -300. The chosen string is also stored back on the config.
		if (camSelected.CamUseCustomFrustum == false)
		{
			camSelected.CamOrtoFrustum = $"containerWidth / - 2, containerWidth / 2, containerHeight / 2, containerHeight / - 2";
		}
		else if (camSelected.CamUseAspect == false)
		{
			camSelected.CamOrtoFrustum = $"{camSelected.CamOrtoCustomFrustum.DtoJs()} * camAspect / - 2, {camSelected.CamOrtoCustomFrustum.DtoJs()} * camAspect / 2, {camSelected.CamOrtoCustomFrustum.DtoJs()} / 2, {camSelected.CamOrtoCustomFrustum.DtoJs()} / - 2";
		}
		else
		{
			// Both values are known here, so the frustum is computed in C# and rounded to four
			// places. The width is the size times the aspect, the height the size: for example,
			// 10 * 1.777777 = 17.77777, which gives -8.8889, 8.8889, 5, -5.
			var customFrustum = camSelected.CamOrtoCustomFrustum * camSelected.CamCustomAspect;

			camSelected.CamOrtoFrustum = $"{FixForJs(customFrustum / (-2))}, {FixForJs(customFrustum / 2)}, {FixForJs(camSelected.CamOrtoCustomFrustum / 2)}, {FixForJs(camSelected.CamOrtoCustomFrustum / (-2))}";
		}

		return camSelected.CamOrtoFrustum;
	}

	/// <summary>
	/// Sets the cam target.
	/// </summary>
	/// <returns>CameraTarget settings for orbit controls.</returns>
	public string SetCamTarget()
	{
		var camSelected = _appState.CurrentCameraConfig;
		sceneWrite = "/*! START_CAMERA_TARGET */" + Environment.NewLine;

		if (camSelected.UseCamTarget == true)
		{
			sceneWrite += UseCustomCamTarget() + Environment.NewLine;
		}

		sceneWrite += "/*! END_CAMERA_TARGET */";

		//Return overall function as string
		return sceneWrite;
	}

	//camera methods
	/// <summary>
	/// Uses the custom cam target.
	/// </summary>
	/// <returns>Perfect Target lookat for the camera in the scene.</returns>
	private string UseCustomCamTarget()
	{
		var camSelected = _appState.CurrentCameraConfig;

		if (camSelected.CamLookAt == true)
		{
			tempString = "        this.controls.target = this.scene.position;";
		}
		else
		{
			tempString = $"        this.controls.target = new Vector3( {camSelected.CamTargetPosX.DtoJs()}, {camSelected.CamTargetPosY.DtoJs()}, {camSelected.CamTargetPosZ.DtoJs()} );";
		}
		return tempString;
	}

	/// <summary>
	/// Sets the 3D effect.
	/// </summary>
	public string Set3dEffect()
	{
		var camSelected = _appState.CurrentCameraConfig;

		jsm.Clear();

		sceneWrite = "/*! START_3D_EFFECT */" + Environment.NewLine;

		//3D stereo camera
		if (camSelected.CamType == 4)
		{
			//0 = Select Renderer, 1 = Anagraph, 2 = Parallax, 3 = Stereo
			if (camSelected.Cam3dEffType <= 1)
			{
				camSelected.Cam3dEffType = 1;
			}

			switch (camSelected.Cam3dEffType)
			{
				case 0:
				case 1:
					// offsetWidth is 0 for a hidden or unsized container, and 0 is falsy in
					// JavaScript, so the size falls back to 2.
					sceneWrite += "const width = container.offsetWidth || 2;" + Environment.NewLine;
					sceneWrite += "const height = container.offsetHeight || 2;" + Environment.NewLine;
					sceneWrite += "effect = new AnaglyphEffect( renderer );" + Environment.NewLine;
					sceneWrite += "effect.setSize( width, height );" + Environment.NewLine;
					jsm.Add("AnaglyphEffect");
					break;
				case 2:
					sceneWrite += "const width = container.offsetWidth || 2;" + Environment.NewLine;
					sceneWrite += "const height = container.offsetHeight || 2;" + Environment.NewLine;
					sceneWrite += "effect = new ParallaxBarrierEffect( renderer );" + Environment.NewLine;
					sceneWrite += "effect.setSize( width, height );" + Environment.NewLine;
					jsm.Add("ParallaxBarrierEffect");
					break;
				case 3:
					sceneWrite += "effect = new StereoEffect( renderer );" + Environment.NewLine;
					sceneWrite += "effect.setSize( container.offsetWidth, container.offsetHeight );" + Environment.NewLine;
					jsm.Add("StereoEffect");
					break;
			}
		}

		sceneWrite += "/*! END_3D_EFFECT */";

		return sceneWrite;
	}

	public async Task Set3dEffToWork()
	{
		var camSelected = _appState.CurrentCameraConfig;

		//Update js/mainapp.js to use the correct renderer for 3D effect
		if (camSelected.CamType == 4)
		{
			// The renderer calls are swapped for effect calls by exact text match, so the strings
			// must match MainApp.js character for character.
			await _htmlCreator.StringReplace("this.renderer.setSize(newConWidth, newConHeight);", "this.effect.setSize(newConWidth, newConHeight);", ["js", "MainApp.js"]);
			await _htmlCreator.StringReplace("this.renderer.render(this.scene, this.camera);", "this.effect.render(this.scene, this.camera);", ["js", "MainApp.js"]);
		}
		else
		{
			await _htmlCreator.StringReplace("this.effect.setSize(newConWidth, newConHeight);", "this.renderer.setSize(newConWidth, newConHeight);", ["js", "MainApp.js"]);
			await _htmlCreator.StringReplace("this.effect.render(this.scene, this.camera);", "this.renderer.render(this.scene, this.camera);", ["js", "MainApp.js"]);
		}

	}
	/// <summary>
	/// Aligns the cameras.
	/// </summary>
	/// <returns>Align for camera is set for combined camera</returns>
	public string AlignCameras()
	{
		var camSelected = _appState.CurrentCameraConfig;

		sceneWrite = "/*! START_ALIGN_CAMERAS */" + Environment.NewLine;

		if (camSelected.CamType == 3)
		{
			sceneWrite += "        this.cameraOrtho.position.copy(this.cameraPerspective.position)" + Environment.NewLine;
			sceneWrite += "        this.cameraOrtho.rotation.copy(this.cameraPerspective.rotation)" + Environment.NewLine;
		}

		sceneWrite += "/*! END_ALIGN_CAMERAS */";

		//Return overall function as string
		return sceneWrite;
	}

	/// <summary>
	/// Sets the module imports.
	/// </summary>
	/// <returns>imports for cameras written.</returns>
	/// <remarks>
	/// <br/>
	///Use this function to fix the module imports to be precise. Based on cameras and effects used; remove unused and unnecessary import from void.
	/// </remarks>
	public string WriteModuleImports()
	{
		sceneWrite = "/*! IMPORTS_START */" + Environment.NewLine;

		if (main.Count > 0)
		{
			// Distinct guards against a repeated name, because a duplicate binding in one import
			// statement is a syntax error in an ES module.
			sceneWrite += "import { " + string.Join(", ", main.Distinct()) + " } from 'three';" + Environment.NewLine;
		}

		if (jsm.Count > 0)
		{
			jsm = jsm.Distinct().ToList();
			foreach (var jsmCam in jsm)
			{
				// The module path comes from the class name. AnaglyphEffect, for example, imports
				// from 'three/addons/effects/AnaglyphEffect.js'.
				sceneWrite += $"import {{ {jsmCam} }} from 'three/addons/effects/{jsmCam}.js';" + Environment.NewLine;
			}
		}

		sceneWrite += "/*! IMPORTS_END */";

		return sceneWrite;
	}

	/// <summary>
	/// Gets the type of the camera.
	/// </summary>
	/// <returns>String value of the camera type selected.</returns>
	private string GetCameraType()
	{
		string cameraType;

		switch (_appState.CurrentCameraConfig.CamType)
		{
			case 0:
				cameraType = "Perspective Camera";
				break;
			case 1:
				cameraType = "Perspective Camera";
				break;
			case 2:
				cameraType = "Orthographic Camera";
				break;
			case 3:
				cameraType = "Combined Camera";
				break;
			case 4:
				cameraType = "Stereo Camera";
				break;
			default:
				cameraType = "Not Set";
				break;
		}

		return cameraType;
	}

	/// <summary>
	/// Rounding keeps long fractions, such as 8.888888…, out of the generated JavaScript.
	/// </summary>
	private static string FixForJs(double value)
	{
		return Math.Round(value, 4).DtoJs();
	}

}
