import { MainApp } from './MainApp.js';
import { MeshPhongMaterial, MeshLambertMaterial, MeshStandardMaterial, MeshPhysicalMaterial, MeshToonMaterial } from 'three';

// Page helpers called from the generated markup (inline onclick/oninput/onchange).
window.goFullScreen = () => {
    if (document.fullscreenElement) document.exitFullscreen();
    else document.documentElement.requestFullscreen();
};
document.addEventListener('fullscreenchange', () => {
    document.querySelectorAll('.fsButtons').forEach((el) => el.classList.toggle('hidden'));
});

window.panelToggle = (btn) => {
    const panel = btn.parentElement.parentElement;
    panel.classList.toggle('open');
    btn.querySelectorAll('.panelTogglers').forEach((el) => el.classList.toggle('hidden'));
};

window.openTab = (key, btn, pos) => {
    const panel = document.getElementById(pos);
    if (panel && !panel.classList.contains('open')) panel.querySelector('#toggleButton')?.click();
    document.querySelectorAll('.tabContent').forEach((el) => el.classList.toggle('active', el.id === key));
    document.querySelectorAll('.tablink').forEach((el) => el.classList.toggle('active', el === btn));
};

window.closeAllTabs = (pos) => {
    document.querySelectorAll('.tabContent, .tablink').forEach((el) => el.classList.remove('active'));
    const panel = document.getElementById(pos);
    if (panel?.classList.contains('open')) panel.querySelector('#toggleButton')?.click();
};

window.rangeChange = (el) => {
    const label = el.previousElementSibling;
    if (label?.dataset.valuetext) label.textContent = label.dataset.valuetext + ': ' + el.value;
    const p = ((el.value - el.min) / (el.max - el.min)) * 100;
    el.style.background = `linear-gradient(to right, var(--accentColor) 0% ${p}%, var(--accentFontColor) ${p}% 100%)`;
};

window.setExposure = (el, renderer) => {
    renderer.toneMappingExposure = parseFloat(el.value);
};

window.setLight = (el, scene) => {
    const light = scene.getObjectByName(el.id);
    if (light) light.intensity = parseFloat(el.value);
};

document.addEventListener('click', (e) => {
    const header = e.target.closest('.accordion');
    if (header) header.classList.toggle('active');
});

// Texture and material menu controls act on the clicked object, or on the whole model.
const forMeshes = (fn) => (app.selected ?? app.object)?.traverse((o) => { if (o.isMesh) fn(o); });
const num = (id) => parseFloat(document.getElementById(id)?.value);
const materials = { MeshPhongMaterial, MeshLambertMaterial, MeshStandardMaterial, MeshPhysicalMaterial, MeshToonMaterial };

function applyMaterial(type) {
    const color = document.getElementById(type + 'Color')?.value;
    forMeshes((m) => {
        m.userData.ownMaterial ??= m.material;
        if (type === 'appliedMaterial') {
            m.material = m.userData.ownMaterial;
            if (color && !Array.isArray(m.material)) m.material.color?.set(color);
            return;
        }
        const opacity = num(type + 'Opacity');
        const params = { color, shininess: num(type + 'Shininess'), metalness: num(type + 'Metalness'),
            roughness: num(type + 'Roughness'), opacity, transparent: opacity < 1 };
        Object.keys(params).forEach((k) => (params[k] === undefined || Number.isNaN(params[k])) && delete params[k]);
        const own = Array.isArray(m.userData.ownMaterial) ? m.userData.ownMaterial[0] : m.userData.ownMaterial;
        m.material = new materials[type]({ ...params, map: own?.map ?? null });
    });
}

function applyMapping() {
    const wrap = [1001, 1000, 1002][num('wrapping')] ?? 1000;
    forMeshes((m) => [m.material].flat().forEach((mat) => {
        const map = mat?.map;
        if (!map) return;
        map.wrapS = map.wrapT = wrap;
        map.repeat.set(num('repeatX'), num('repeatY'));
        map.rotation = num('rotation');
        map.center.set(num('centerX'), num('centerY'));
        map.offset.set(num('offsetX'), num('offsetY'));
        map.flipY = document.getElementById('flipY').checked;
        map.needsUpdate = true;
    }));
}

document.addEventListener('input', (e) => {
    const t = e.target;
    if (t.id === 'materialType') {
        document.querySelectorAll('.matFieldset').forEach((f) => f.classList.toggle('hidden', f.id !== t.value));
    }
    if (t.id === 'materialType' || t.closest('.matFieldset')) applyMaterial(document.getElementById('materialType').value);
    if (['wrapping', 'repeatX', 'repeatY', 'rotation', 'centerX', 'centerY', 'offsetX', 'offsetY', 'flipY'].includes(t.id)) applyMapping();
});

const app = new MainApp(document.getElementById('sceneContainer'));
window.app = app;
await app.init();

/*! START_USER_CUSTOM_CODE */
/*! END_USER_CUSTOM_CODE */
