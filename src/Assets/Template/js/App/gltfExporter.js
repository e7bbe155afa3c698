import { GLTFExporter } from 'three/addons/exporters/GLTFExporter.js';
import { download, exportTarget, withoutHelpers } from './usdzExporter.js';

// The Extras menu's button: downloads the model (or the whole scene) as GLB or glTF.
export async function exportGltfScene() {
    const binary = document.getElementById('exportAsGlb')?.checked ?? true;
    const target = exportTarget();
    const result = await withoutHelpers(target, (t) => new GLTFExporter().parseAsync(t, { binary, onlyVisible: true, animations: t.animations ?? [] }));
    const name = target.name || 'scene';
    download(binary ? result : JSON.stringify(result), name + (binary ? '.glb' : '.gltf'));
}
