import { AnimationMixer, BoxHelper } from 'three';

// The model to load, relative to index.html (e.g. 'assets/model/chair.glb'); empty: no model.
const modelUrl = '';

async function getLoader(ext) {
    if (ext === 'glb' || ext === 'gltf') {
        const { GLTFLoader } = await import('three/addons/loaders/GLTFLoader.js');
        const { DRACOLoader } = await import('three/addons/loaders/DRACOLoader.js');
        const dracoLoader = new DRACOLoader();
    dracoLoader.setDecoderPath( 'https://www.gstatic.com/draco/versioned/decoders/1.5.7/' );
        return new GLTFLoader().setDRACOLoader(dracoLoader);
    }
    if (ext === 'obj') {
        const { OBJLoader } = await import('three/addons/loaders/OBJLoader.js');
        const { MTLLoader } = await import('three/addons/loaders/MTLLoader.js');
        const loader = new OBJLoader();
        try {
            const mtl = await new MTLLoader().loadAsync(modelUrl.replace(/\.obj$/i, '.mtl'));
            mtl.preload();
            loader.setMaterials(mtl);
        } catch {
            // no .mtl beside the model: OBJLoader's default material
        }
        return loader;
    }
    if (ext === 'fbx') return new (await import('three/addons/loaders/FBXLoader.js')).FBXLoader();
    if (ext === '3ds') return new (await import('three/addons/loaders/TDSLoader.js')).TDSLoader();
    if (ext === 'dae') return new (await import('three/addons/loaders/ColladaLoader.js')).ColladaLoader();
    throw new Error('Unsupported model format: ' + ext);
}

// Resolves to the loaded root object (not yet added to the scene), or null without a model.
export async function createModel(scene, onProgress = () => {}) {
    if (!modelUrl) return null;
    const loader = await getLoader(modelUrl.split('.').pop().toLowerCase());
    return new Promise((resolve, reject) => {
        loader.load(modelUrl, (result) => {
            const object = result.scene ?? result;
            object.animations = result.animations?.length ? result.animations : (object.animations ?? []);
            object.userData.cameras = result.cameras ?? [];
/*! START_OBJ_HELPER */
/*! END_OBJ_HELPER */
            resolve(object);
        }, (e) => e.total && onProgress(Math.round((e.loaded / e.total) * 100)), reject);
    });
}

// One action per clip, none started; MainApp keeps them as animActions.
export function createAnimations(object) {
    const mixer = new AnimationMixer(object);
    const actions = object.animations.map((clip) => mixer.clipAction(clip));
    return { mixer, actions };
}
