import { USDZExporter } from 'three/addons/exporters/USDZExporter.js';

async function toUsdz(object) {
    return new USDZExporter().parseAsync(object);
}

// The target of the Extras buttons: the model, or the whole scene when that box is ticked.
export function exportTarget() {
    const app = window.app;
    return document.getElementById('exportWholeScene')?.checked || !app.object ? app.scene : app.object;
}

// Runs an export with helpers, sky and markers (userData.xrVisible === false) hidden.
export async function withoutHelpers(target, exportFn) {
    const hidden = [];
    target.traverse((o) => o.userData.xrVisible === false && o.visible && hidden.push(o));
    hidden.forEach((o) => (o.visible = false));
    try {
        return await exportFn(target);
    } finally {
        hidden.forEach((o) => (o.visible = true));
    }
}

export function download(data, fileName) {
    const a = document.createElement('a');
    a.href = URL.createObjectURL(new Blob([data]));
    a.download = fileName;
    a.click();
    setTimeout(() => URL.revokeObjectURL(a.href), 1000);
}

// Called by the desktop app: exports the loaded model as USDZ and posts it to its upload server,
// which saves it as assets/model/<name>.usdz (a bulk export adds the X-Model-Path and X-Model-Ext
// headers: it is saved beside that model in the bulk folder).
export async function exportObjAsUSD(name, port, headers = {}) {
    const app = window.app;
    await app.ready;
    const url = `http://localhost:${port}/upload/`;
    try {
        if (!app.object) throw new Error('no model loaded');
        const data = await toUsdz(app.object);
        const res = await fetch(url, { method: 'POST', headers: { 'X-Model-Name': name, ...headers }, body: data });
        return res.ok ? 'saved' : 'failed';
    } catch (err) {
        console.error('USDZ export failed:', err);
        await fetch(url, { method: 'POST', body: JSON.stringify({ type: 'error', name, message: String(err.message ?? err) }) }).catch(() => {});
        return 'failed';
    }
}

// The Extras menu's button: downloads the model (or the whole scene) as a USDZ file.
export async function exportAsUSDZ() {
    const target = exportTarget();
    download(await withoutHelpers(target, toUsdz), (target.name || 'scene') + '.usdz');
}
