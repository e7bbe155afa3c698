import { Vector3, CubicBezierCurve3 } from 'three';
import { Tween, Easing, Group } from '@tweenjs/tween.js';

/*! START_TWEEN_CLASS */
class TweenClass {}
/*! END_TWEEN_CLASS */

export { TweenClass };
