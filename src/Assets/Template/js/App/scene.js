/*! IMPORTS_START */
import { Scene } from 'three';
/*! IMPORTS_END */

// Returns [scene, sky]; sky is null unless the SCENE block creates one.
export function createScene() {
/*! START_SCENE */
const scene = new Scene();
scene.userData.xrVisible = true;
let sky = null;
/*! END_SCENE */
    return [scene, sky];
}

export async function createCubeCamera() {
/*! START_CUBECAMERA */
/*! END_CUBECAMERA */
    return [cubeCamera, cubeRenderTarget];
}
