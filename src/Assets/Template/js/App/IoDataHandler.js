import { Vector3 } from 'three';

const fmt = (v) => [v.x, v.y, v.z].map((n) => +n.toFixed(4)).join(',');

// 'Pos:x,y,z@@Targ:x,y,z' of an object (a light) and its target, read by the desktop app from #AllIOData.
export function getObjectMatrix(obj, target) {
    return `Pos:${fmt(obj.position)}@@Targ:${fmt(target?.position ?? new Vector3())}`;
}

export class IoDataHandler {
    constructor(object, control, element) {
        this.object = object;
        this.control = control;
        this.element = element;
    }

    // 'Pos:x,y,z@@Rot:x,y,z@@Targ:x,y,z' of a camera and its controls target, for #CamIOData.
    getCameraData(camera = this.object, controls = this.control) {
        return `Pos:${fmt(camera.position)}@@Rot:${fmt(camera.rotation)}@@Targ:${fmt(controls.target)}`;
    }

    getObjectMatrix(obj, target) {
        return getObjectMatrix(obj, target);
    }
}
