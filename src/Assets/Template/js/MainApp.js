/*! START_ALL_MAIN_IMPORTS */
import { createCamera } from './App/camera.js';
import { createScene } from './App/scene.js';
import { createLights } from './App/lights.js';
import { createRenderer } from './App/renderer.js';
import { createModel, createAnimations } from './App/model.js';
import { GridHelper } from 'three';
import { createControls } from './App/controls.js';
import { Vector2, Vector3, Raycaster, Scene, Box3 } from 'three';//Vector3 imported with controls target
import { ArrowHelper } from 'three';
import { AxesHelper } from 'three';
import { Raycast } from './App/Raycaster.js';
import { IoDataHandler } from './App/IoDataHandler.js';
import { Timer } from 'three';
import Stats from 'three/addons/libs/stats.module.js';
import { Resize } from './App/Resize.js';
import { exportObjAsUSD } from './App/usdzExporter.js';
/*! END_ALL_MAIN_IMPORTS */

export class MainApp {
    objects = [];
    animActions = [];

    constructor(container) {
        this.container = container;
        this.ready = new Promise((resolve) => (this.setReady = resolve));
    }

    async init() {
        this.camAspect = this.container.clientWidth / this.container.clientHeight;
        const [scene, sky] = createScene();
        this.scene = scene;
        this.sky = sky;
        if (sky) scene.add(sky);
        this.renderer = createRenderer(this.container);
        this.container.append(this.renderer.domElement);
/*! START_CAMERA */
this.camera = createCamera(this.camAspect, this.container)[0];
/*! END_CAMERA */
/*! START_3D_EFFECT */
/*! END_3D_EFFECT */
        this.controls = createControls(this.camera, this.renderer, this.scene);
/*! START_CAMERA_TARGET */
/*! END_CAMERA_TARGET */
        this.controls.update?.();
/*! START_STATS */
        this.stats = new Stats();
        document.body.appendChild(this.stats.dom);
/*! END_STATS */
/*! START_HELPERS */
        const gridHelper = new GridHelper(10, 10, '#FFFFFF', '#FFFFFF');
        gridHelper.userData.xrVisible = false;
        gridHelper.position.set(0, -0.01, 0);
        this.scene.add(gridHelper);
/*! END_HELPERS */
/*! START_ARROW_HELPER */
        const arrowHelper = new ArrowHelper(new Vector3(), new Vector3(), 1, '#FFFFFF');
        arrowHelper.userData.xrVisible = false;
        this.scene.add(arrowHelper)
/*! END_ARROW_HELPER */
/*! START_CAMERA_HELPER */
/*! END_CAMERA_HELPER */
/*! START_LIGHTS */
        let allLights = await createLights();
        allLights.forEach((x) => this.scene.add(x));
/*! END_LIGHTS */
/*! START_CUBECAMERA */
/*! END_CUBECAMERA */
        if (this.cubeCamera) {
            this.cubeCamera.update(this.renderer, this.scene);
            this.scene.environment = this.cubeRenderTarget.texture;
        }
/*! START_COMPOSER */
        const postProc = undefined;
/*! END_COMPOSER */
/*! START_DRAG_CONTROLS */
/*! END_DRAG_CONTROLS */
/*! START_TWEENS_LOGIC */
this.tweenGroup = undefined;
/*! END_TWEENS_LOGIC */
/*! START_AR_LOGIC */
/*! END_AR_LOGIC */
        this.raycast = new Raycast(this, arrowHelper);
        this.camData = new IoDataHandler(this.camera, this.controls, document.getElementById('CamIOData'));
        this.controls.addEventListener('change', this.writeCamData);
        this.writeCamData();
        this.resizer = new Resize(this.container, this.onResize);
        this.timer = new Timer();
        this.timer.connect(document);
        this.renderer.setAnimationLoop(this.render);
        await this.loadModel();
/*! START_ALL_IODATA_HANDLER */
/*! END_ALL_IODATA_HANDLER */
    }

    async loadModel() {
        const loader = document.getElementById('loaderText');
        try {
            const object = await createModel(this.scene, (pct) => (loader.textContent = `Loading... ${pct}%`));
            if (object) {
                this.object = object;
                this.scene.add(object);
                this.objects.push(object);
                const { mixer, actions } = createAnimations(object);
                this.mixer = mixer;
                this.animActions = actions;
                if (actions.length) this.activateAllActions?.();
            }
        } catch (err) {
            console.error('Model loading failed:', err);
        }
        loader.classList.add('hidden');
        document.getElementById('customLoader')?.classList.add('hidden');
        this.setReady();
    }

    render = () => {
        this.timer.update();
        const delta = this.timer.getDelta();
        this.mixer?.update(delta);
        this.tweenGroup?.update();
        this.controls.update?.(delta);
        if (!this.renderer.xr.isPresenting) this.renderer.clear();
/*! START_WHO_RENDER_SCENE */
        this.renderer.render(this.scene, this.camera);
/*! END_WHO_RENDER_SCENE */
        this.stats?.update();
    };

    onResize = () => {
        const newConWidth = this.container.clientWidth;
        const newConHeight = this.container.clientHeight;
        const aspect = newConWidth / newConHeight;
        new Set([this.camera, this.cameraPerspective, this.cameraOrtho]).forEach((cam) => {
            if (!cam) return;
            if (cam.isPerspectiveCamera) {
                cam.aspect = aspect;
            } else {
                const half = (cam.top - cam.bottom) / 2;
                cam.left = -half * aspect;
                cam.right = half * aspect;
            }
            cam.updateProjectionMatrix();
        });
        this.renderer.setSize(newConWidth, newConHeight);
        this.composer?.setSize(newConWidth, newConHeight);
    };

    writeCamData = () => {
        this.camData.element.innerText = this.camData.getCameraData(this.camera, this.controls);
    };

    moveCamera = (pos, targ) => {
        this.camera.position.set(...pos);
        this.controls.target.set(...targ);
        this.controls.update?.();
        this.writeCamData();
    };

    useCamera(cam) {
        this.camera = cam;
        this.controls.object = cam;
        cam.lookAt(this.controls.target);
        this.onResize();
        this.controls.update?.();
    }

    setOrthographic = () => {
        if (!this.cameraOrtho || this.camera === this.cameraOrtho) return;
/*! START_ALIGN_CAMERAS */
/*! END_ALIGN_CAMERAS */
        this.useCamera(this.cameraOrtho);
    };

    setPerspective = () => {
        if (!this.cameraPerspective || this.camera === this.cameraPerspective) return;
        this.cameraPerspective.position.copy(this.camera.position);
        this.useCamera(this.cameraPerspective);
    };

    setCamera = (name) => {
        const sceneCam = (this.object?.userData.cameras ?? []).find((c) => c.name === name) ?? this.object?.getObjectByName(name);
        if (!sceneCam) return;
/*! START_CAMERA_LOGIC */
/*! END_CAMERA_LOGIC */
    };

    startStopAnimation = () => {
/*! START_ANIM_LOGIC */
/*! END_ANIM_LOGIC */
    };

    exportObjAsUSD = (name, port) => exportObjAsUSD(name, port);
}

/*! START_EXPORT_SCENE */
/*! END_EXPORT_SCENE */
