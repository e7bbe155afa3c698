/*! IMPORTS_START */
import { Vector2 } from 'three';
/*! IMPORTS_END */

// Called with `new`: returns an object holding the composer and each pass the block creates.
export function addEffects(renderer, scene, camera) {
    const effComposer = {};
/*! START_POSTPROCESSING */
/*! END_POSTPROCESSING */
    return effComposer;
}
