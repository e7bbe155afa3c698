/*! IMPORTS_START */
import { Color, AmbientLight, DirectionalLight } from 'three';
/*! IMPORTS_END */

// Returns the lights, their helpers and targets; MainApp adds each to the scene.
export async function createLights() {
    const allLights = [];
/*! START_LIGHTS */
    const AmbientLight1 = new AmbientLight( 0xFFFFFF, 0.5 );
    AmbientLight1.name = 'AmbientLight1';
    AmbientLight1.userData.xrVisible = true;
    allLights.push( AmbientLight1 );
    const DirectionalLight1 = new DirectionalLight( 0xFFFFFF, 2 );
    DirectionalLight1.position.set( 5, 10, 7 );
    DirectionalLight1.userData.xrVisible = true;
    DirectionalLight1.name = 'DirectionalLight1';
    allLights.push( DirectionalLight1 );
/*! END_LIGHTS */
/*! START_LIGHT_VARS */
/*! END_LIGHT_VARS */
/*! START_SHADOWS */
/*! END_SHADOWS */
    return allLights;
}
