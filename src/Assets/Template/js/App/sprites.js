import { TextureLoader, SRGBColorSpace, SpriteMaterial, Sprite } from 'three';

// Camera-view markers; a marker's click handler calls moveCamera.
const allSprites = [];
const moveCamera = (pos, target) => window.app.moveCamera(pos, target);
/*! START_SPRITE_LOGIC */
/*! END_SPRITE_LOGIC */

export { allSprites };
