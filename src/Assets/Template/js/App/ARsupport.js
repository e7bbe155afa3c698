import { ARButton } from 'three/addons/webxr/ARButton.js';

/*! START_AR_VARS */
/*! END_AR_VARS */

// Adds the AR entry: Quick Look link to the USDZ file on iOS, WebXR AR button elsewhere.
export function injectArEntry(renderer) {
    const link = document.createElement('a');
    if (link.relList.supports('ar')) {
        link.rel = 'ar';
        link.href = usdzUrl;
        link.className = 'arEntry ' + btnPosClass;
        link.style.opacity = btnOpacity;
        link.className += ' button';
        const img = document.createElement('img'); // Quick Look needs an image as the link's first child
        img.src = "data:image/svg+xml,<svg xmlns='http://www.w3.org/2000/svg' width='24' height='24'/>";
        link.append(img, 'View in AR');
        document.body.appendChild(link);
        return;
    }
    // The AR overlay holds the AR buttons (#arui) and an exit button while a session runs.
    const overlay = document.createElement('div');
    overlay.style.display = 'none';
    const exit = document.createElement('button');
    exit.className = 'arbutton';
    exit.textContent = 'Exit AR';
    exit.onclick = () => renderer.xr.getSession()?.end();
    overlay.appendChild(exit);
    const arui = document.getElementById('arui');
    if (arui) overlay.appendChild(arui);
    document.body.appendChild(overlay);
    const button = ARButton.createButton(renderer, {
        requiredFeatures: ['hit-test'],
        optionalFeatures: ['dom-overlay', 'light-estimation'],
        domOverlay: { root: overlay },
    });
    button.classList.add('arEntry', btnPosClass);
    button.style.opacity = btnOpacity;
    document.body.appendChild(button);
}
