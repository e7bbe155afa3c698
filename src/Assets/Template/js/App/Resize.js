// Calls onResize whenever the container changes size (and once when observing starts).
export class Resize {
    constructor(container, onResize) {
        this.observer = new ResizeObserver(() => onResize());
        this.observer.observe(container);
    }
}
