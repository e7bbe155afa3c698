import { Raycaster, Vector2, Color } from 'three';

const flyMotion = 'from-left'; const animDelay = '100'; const showCloseBtn = true; const camAnimDur = 2000; const tooltipShowTimer = 200;
const emissiveIntensity = 1;
const useObjOverlay = false;
const objHoverColor = new Color('#FFFF00');
const useSpriteOverlay = true;
const useAdvConnOnObjects = false;

// Pointer picking on app.objects: hover colour, sprite tooltips, clicks (sprites move the camera).
export class Raycast {
    constructor(app, arrowHelper) {
        this.app = app;
        this.arrowHelper = arrowHelper;
        this.raycaster = new Raycaster();
        this.pointer = new Vector2();
        this.hovered = null;
        this.tooltip = document.getElementById('tooltip');
        this.flyout = createFlyout();
        const el = app.renderer.domElement;
        el.addEventListener('pointermove', (e) => this.onMove(e));
        el.addEventListener('click', (e) => this.onClick(e));
    }

    pick(e) {
        if (this.app.tweenClass && !this.app.tweenClass.isRaycastEnabled()) return null;
        const r = this.app.renderer.domElement.getBoundingClientRect();
        this.pointer.set(((e.clientX - r.left) / r.width) * 2 - 1, -((e.clientY - r.top) / r.height) * 2 + 1);
        this.raycaster.setFromCamera(this.pointer, this.app.camera);
        return this.raycaster.intersectObjects(this.app.objects, true).find((h) => h.object.visible && !h.object.userData.noPick) ?? null;
    }

    onMove(e) {
        const hit = this.pick(e);
        const obj = hit?.object ?? null;
        if (this.arrowHelper && hit?.face) {
            this.arrowHelper.position.copy(hit.point);
            this.arrowHelper.setDirection(hit.face.normal.clone().transformDirection(obj.matrixWorld));
        }
        if (obj === this.hovered) return;
        this.unhover();
        if (!obj) return;
        this.hovered = obj;
        this.app.outlineEff && (this.app.outlineEff.selectedObjects = [obj]);
        if (obj.isSprite) {
            if (useSpriteOverlay) obj.material.color.copy(objHoverColor);
            if (obj.userData.toolTip && this.tooltip) {
                this.timer = setTimeout(() => {
                    this.tooltip.innerHTML = obj.userData.toolTip;
                    this.tooltip.style.left = e.clientX + 12 + 'px';
                    this.tooltip.style.top = e.clientY + 12 + 'px';
                    this.tooltip.classList.remove('hidden');
                }, tooltipShowTimer);
            }
        } else if (useObjOverlay && obj.material?.emissive) {
            obj.userData.emissive = obj.material.emissive.clone();
            obj.material.emissive.copy(objHoverColor).multiplyScalar(emissiveIntensity);
        }
    }

    unhover() {
        const obj = this.hovered;
        if (!obj) return;
        clearTimeout(this.timer);
        this.tooltip?.classList.add('hidden');
        if (obj.isSprite) obj.material.color.set(0xffffff);
        else if (obj.userData.emissive) obj.material.emissive.copy(obj.userData.emissive);
        if (this.app.outlineEff) this.app.outlineEff.selectedObjects = [];
        this.hovered = null;
    }

    onClick(e) {
        const obj = this.pick(e)?.object;
        showFlyout(this.flyout, obj);
        if (!obj) return;
        if (obj.userData.raycast) {
            obj.dispatchEvent({ type: 'click' });
            return;
        }
        this.app.selected = obj;
        if (useAdvConnOnObjects) {
            // a menu panel named after the object (data-valueText) carries the connection's onClick
            const panel = [...document.querySelectorAll('[data-valuetext]')].find((p) => p.dataset.valuetext === obj.name);
            panel?.parentElement?.previousElementSibling?.click();
        }
    }
}

// The flyout: the picked object's menu panel (class flyoutCheck, data-valueText = the object's
// name), coming in from the flyMotion side after animDelay; a click elsewhere closes it.
function createFlyout() {
    const flyout = document.createElement('div');
    flyout.id = 'flyout';
    flyout.className = flyMotion;
    flyout.innerHTML = (showCloseBtn ? '<button id="flyoutClose" title="Close">&times;</button>' : '') + '<div id="flyoutContent"></div>';
    flyout.querySelector('#flyoutClose')?.addEventListener('click', () => flyout.classList.remove('open'));
    document.body.append(flyout);
    return flyout;
}

function showFlyout(flyout, obj) {
    const panels = [...document.querySelectorAll('.flyoutCheck')];
    let panel;
    for (let o = obj; o && !panel; o = o.parent) panel = panels.find((p) => p.dataset.valuetext === o.name);
    clearTimeout(flyout.timer);
    flyout.classList.remove('open');
    if (!panel) return;
    flyout.querySelector('#flyoutContent').innerHTML = panel.innerHTML;
    flyout.timer = setTimeout(() => flyout.classList.add('open'), animDelay);
}
