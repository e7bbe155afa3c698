import { Mesh, MeshBasicMaterial, RingGeometry, Vector3 } from 'three';

/*! START_AR_VARS */
/*! END_AR_VARS */

// One AR session: a hit-test reticle, tap to place the model, pinch to scale it.
export class ARmanager {
    constructor(renderer, scene, camera, object, groundPlane) {
        Object.assign(this, { renderer, scene, camera, object, groundPlane });
    }

    async init(session) {
        this.session = session;
        const scene = this.scene;
        this.hidden = [];
        scene.traverse((o) => {
            const hide = o.userData.xrVisible === false || (removeLights && o.isLight && o.parent === scene);
            if (hide && o.visible) {
                o.visible = false;
                this.hidden.push(o);
            }
        });
        this.background = scene.background;
        this.envIntensity = scene.environmentIntensity;
        scene.background = null;
        if (this.object) {
            this.saved = [this.object.position.clone(), this.object.quaternion.clone(), this.object.scale.clone()];
            this.object.visible = false;
        }
        const ring = new RingGeometry(innerRadius, outerRadius, thetaSegments, phiSegments, thetaStart, thetaLength).rotateX(-Math.PI / 2);
        this.reticle = new Mesh(ring, new MeshBasicMaterial({ color: reticleColor }));
        this.reticle.matrixAutoUpdate = false;
        this.reticle.visible = false;
        scene.add(this.reticle);
        const viewerSpace = await session.requestReferenceSpace('viewer');
        this.hitTestSource = await session.requestHitTestSource({ space: viewerSpace });
        session.requestAnimationFrame(this.onFrame);
        session.addEventListener('select', () => this.onPointerClick());
        session.addEventListener('end', () => this.end());
        this.onTouch = (e) => this.pinch(e);
        window.addEventListener('touchmove', this.onTouch);
        window.addEventListener('touchend', this.onTouch);
    }

    onFrame = (time, frame) => {
        if (!this.session) return;
        const hits = frame.getHitTestResults(this.hitTestSource);
        const pose = hits.length ? hits[0].getPose(this.renderer.xr.getReferenceSpace()) : null;
        this.reticle.visible = !!pose;
        if (pose) this.reticle.matrix.fromArray(pose.transform.matrix);
        this.session.requestAnimationFrame(this.onFrame);
    };

    onPointerClick() {
        if (!this.object || !this.reticle?.visible) return;
        this.reticle.matrix.decompose(this.object.position, this.object.quaternion, new Vector3());
        this.object.visible = true;
        if (this.groundPlane) this.groundPlane.position.y = this.object.position.y;
    }

    pinch(e) {
        if (e.touches.length !== 2 || !this.object?.visible) {
            this.pinchStart = null;
            return;
        }
        const d = Math.hypot(e.touches[0].clientX - e.touches[1].clientX, e.touches[0].clientY - e.touches[1].clientY);
        if (this.pinchStart) this.object.scale.multiplyScalar(1 + (d / this.pinchStart - 1) * pinchSensitivity);
        this.pinchStart = d;
    }

    _handleEstimationStart(xrLight) {
        this.scene.environment = xrLight.environment;
        this.scene.environmentIntensity = arEnvMapIntensity;
    }

    _handleEstimationEnd(xrLight, sceneEnv) {
        this.scene.environment = sceneEnv ?? null;
        this.scene.environmentIntensity = this.envIntensity;
    }

    end() {
        this.hitTestSource?.cancel();
        this.session = null;
        this.scene.remove(this.reticle);
        this.hidden.forEach((o) => (o.visible = true));
        this.scene.background = this.background;
        if (this.object) {
            const [p, q, s] = this.saved;
            this.object.position.copy(p);
            this.object.quaternion.copy(q);
            this.object.scale.copy(s);
            this.object.visible = true;
        }
        window.removeEventListener('touchmove', this.onTouch);
        window.removeEventListener('touchend', this.onTouch);
        const arui = document.getElementById('arui');
        if (arui) arui.style.display = 'none';
    }
}
