/*! IMPORTS_START */
import { OrbitControls } from 'three/addons/controls/OrbitControls.js';
/*! IMPORTS_END */
// Not in the IMPORTS block: the navigation update rewrites that block without DragControls.
import { DragControls } from 'three/addons/controls/DragControls.js';

export function createControls(camera, renderer, scene) {
/*! START_CONTROLS */
const controls = new OrbitControls(camera, renderer.domElement);
controls.enableDamping = true;
/*! END_CONTROLS */
    return controls;
}

export function createDragControls(objects, camera, renderer) {
/*! START_DRAG_CONTROLS */
const dragControls = null
/*! END_DRAG_CONTROLS */
    return dragControls;
}
