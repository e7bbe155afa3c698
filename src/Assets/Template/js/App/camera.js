/*! IMPORTS_START */
import { PerspectiveCamera } from 'three';
/*! IMPORTS_END */

// Returns every camera the CAMERA block pushes; MainApp takes [0], or [perspective, ortho].
export function createCamera(camAspect, container) {
    const cameras = [];
/*! START_CAMERA */
let camera = new PerspectiveCamera( 45, camAspect, 0.1, 1000 );
camera.position.set( 5, 5, 5 );
camera.zoom = 1;
camera.updateProjectionMatrix();
cameras.push(camera);
/*! END_CAMERA */
    return cameras;
}

export function create3dEffects(container, renderer) {
    let effect;
/*! START_3D_EFFECT */
/*! END_3D_EFFECT */
    return effect;
}
