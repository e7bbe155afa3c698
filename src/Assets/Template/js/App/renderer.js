/*! IMPORTS_START */
import { WebGLRenderer, SRGBColorSpace, NoToneMapping } from 'three';
/*! IMPORTS_END */

export function createRenderer(container) {
/*! START_RENDERER */
let containerWidth = container.offsetWidth;
let containerHeight = container.offsetHeight;
const renderer = new WebGLRenderer({ antialias: true });
renderer.autoClear = false;
renderer.setPixelRatio(window.devicePixelRatio);
renderer.setSize(containerWidth, containerHeight);
renderer.outputColorSpace = SRGBColorSpace;
renderer.toneMapping = NoToneMapping;
renderer.toneMappingExposure = 1;
/*! END_RENDERER */
    return renderer;
}
