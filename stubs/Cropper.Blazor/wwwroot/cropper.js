// Stand-in for the Cropper.Blazor package, which no registry serves: only the functions this program calls.
// ES module, imported by CropperJsInterop as ./_content/Cropper.Blazor/cropper.js.

const DEFAULTS = {
    aspectRatio: NaN,
    viewMode: 0,
    dragMode: 'crop',
    autoCropArea: 0.8,
    modal: true,
    guides: true,
    center: true,
    highlight: true,
    background: true,
    autoCrop: true,
    movable: true,
    zoomable: true,
    zoomOnTouch: true,
    zoomOnWheel: true,
    cropBoxMovable: true,
    cropBoxResizable: true,
    toggleDragModeOnDblclick: true,
    responsive: true,
    restore: true
};

const HANDLES = ['n', 's', 'e', 'w', 'ne', 'nw', 'se', 'sw'];
const MIN_BOX = 8;
const clamp = (v, min, max) => Math.min(Math.max(v, min), max);

function merge(options) {
    const o = { ...DEFAULTS };
    for (const [key, value] of Object.entries(options || {})) {
        if (value !== null && value !== undefined) {
            o[key] = value;
        }
    }
    o.aspectRatio = Number(o.aspectRatio) > 0 ? Number(o.aspectRatio) : NaN;
    o.autoCropArea = clamp(Number(o.autoCropArea) || DEFAULTS.autoCropArea, 0.01, 1);
    return o;
}

function el(tag, style, parent) {
    const e = document.createElement(tag);
    Object.assign(e.style, style);
    if (parent) {
        parent.appendChild(e);
    }
    return e;
}

// Shows the image fitted in root, draws a crop box over it and cuts the boxed part of the image
// out on a canvas.
export function init(root, img, options) {
    const o = merge(options);
    let dragMode = o.dragMode === 'move' ? 'move' : o.dragMode === 'none' ? 'none' : 'crop';
    // Image on screen: natural size, base fit scale, zoom factor and top-left offset in root.
    const image = { nw: 0, nh: 0, base: 1, zoom: 1, x: 0, y: 0 };
    let box = null;          // crop box in root coordinates: { left, top, width, height }
    let ready = false;

    Object.assign(root.style, { position: 'relative', overflow: 'hidden', userSelect: 'none', touchAction: 'none' });
    if (o.background) {
        root.style.backgroundColor = '#fff';
        root.style.backgroundImage =
            'linear-gradient(45deg,#ccc 25%,transparent 25%,transparent 75%,#ccc 75%),' +
            'linear-gradient(45deg,#ccc 25%,transparent 25%,transparent 75%,#ccc 75%)';
        root.style.backgroundSize = '16px 16px';
        root.style.backgroundPosition = '0 0,8px 8px';
    }
    Object.assign(img.style, { position: 'absolute', maxWidth: 'none', maxHeight: 'none', transformOrigin: '0 0', pointerEvents: 'none', visibility: 'hidden' });
    img.draggable = false;

    const cropEl = el('div', { position: 'absolute', boxSizing: 'border-box', outline: '1px solid #39f', display: 'none', zIndex: 2 }, root);
    if (o.modal) {
        cropEl.style.boxShadow = '0 0 0 100000px rgba(0,0,0,0.5)';
    }
    if (o.highlight) {
        cropEl.style.backgroundColor = 'rgba(255,255,255,0.1)';
    }
    if (o.guides) {
        el('div', { position: 'absolute', left: 0, right: 0, top: '33.333%', height: '33.333%', borderTop: '1px dashed rgba(238,238,238,.7)', borderBottom: '1px dashed rgba(238,238,238,.7)', pointerEvents: 'none' }, cropEl);
        el('div', { position: 'absolute', top: 0, bottom: 0, left: '33.333%', width: '33.333%', borderLeft: '1px dashed rgba(238,238,238,.7)', borderRight: '1px dashed rgba(238,238,238,.7)', pointerEvents: 'none' }, cropEl);
    }
    if (o.center) {
        el('div', { position: 'absolute', left: '50%', top: '50%', width: '14px', height: 0, marginLeft: '-7px', borderTop: '1px solid rgba(238,238,238,.8)', pointerEvents: 'none' }, cropEl);
        el('div', { position: 'absolute', left: '50%', top: '50%', width: 0, height: '14px', marginTop: '-7px', borderLeft: '1px solid rgba(238,238,238,.8)', pointerEvents: 'none' }, cropEl);
    }
    cropEl.style.cursor = o.cropBoxMovable ? 'move' : 'default';
    if (o.cropBoxResizable) {
        for (const h of HANDLES) {
            const s = { position: 'absolute', width: '10px', height: '10px', background: '#39f', opacity: 0.75 };
            s.left = h.includes('w') ? '-5px' : h.includes('e') ? 'calc(100% - 5px)' : 'calc(50% - 5px)';
            s.top = h.includes('n') ? '-5px' : h.includes('s') ? 'calc(100% - 5px)' : 'calc(50% - 5px)';
            s.cursor = `${h}-resize`;
            el('span', s, cropEl).dataset.handle = h;
        }
    }

    const scale = () => image.base * image.zoom;
    const imageRect = () => ({ left: image.x, top: image.y, width: image.nw * scale(), height: image.nh * scale() });

    // The area the crop box may cover: the whole root, or with viewMode 1 and up the part of the
    // root the image covers.
    function limits() {
        const r = { left: 0, top: 0, right: root.clientWidth, bottom: root.clientHeight };
        if (o.viewMode >= 1) {
            const i = imageRect();
            r.left = Math.max(r.left, i.left);
            r.top = Math.max(r.top, i.top);
            r.right = Math.min(r.right, i.left + i.width);
            r.bottom = Math.min(r.bottom, i.top + i.height);
        }
        return r;
    }

    function fitRatio(width, height, maxWidth, maxHeight) {
        if (isNaN(o.aspectRatio)) {
            return { width: Math.min(width, maxWidth), height: Math.min(height, maxHeight) };
        }
        let w = Math.min(width, maxWidth, maxHeight * o.aspectRatio);
        return { width: w, height: w / o.aspectRatio };
    }

    function clampBox(b) {
        const l = limits();
        const size = fitRatio(b.width, b.height, l.right - l.left, l.bottom - l.top);
        return {
            width: size.width,
            height: size.height,
            left: clamp(b.left, l.left, l.right - size.width),
            top: clamp(b.top, l.top, l.bottom - size.height)
        };
    }

    function render() {
        const s = scale();
        img.style.left = `${image.x}px`;
        img.style.top = `${image.y}px`;
        img.style.width = `${image.nw}px`;
        img.style.height = `${image.nh}px`;
        img.style.transform = `scale(${s})`;
        img.style.visibility = ready ? 'visible' : 'hidden';
        if (box) {
            Object.assign(cropEl.style, { display: 'block', left: `${box.left}px`, top: `${box.top}px`, width: `${box.width}px`, height: `${box.height}px` });
        } else {
            cropEl.style.display = 'none';
        }
    }

    function layout(keepBox) {
        const cw = root.clientWidth;
        const ch = root.clientHeight;
        if (!image.nw || !image.nh || !cw || !ch) {
            return;
        }
        // The box is carried over in image pixels, so it covers the same part after a resize.
        const kept = keepBox && box ? toNatural(box) : null;
        image.base = Math.min(cw / image.nw, ch / image.nh);
        const s = scale();
        image.x = (cw - image.nw * s) / 2;
        image.y = (ch - image.nh * s) / 2;
        if (kept) {
            box = clampBox({ left: image.x + kept.x * s, top: image.y + kept.y * s, width: kept.width * s, height: kept.height * s });
        } else if (o.autoCrop) {
            const l = limits();
            const size = fitRatio((l.right - l.left) * o.autoCropArea, (l.bottom - l.top) * o.autoCropArea,
                (l.right - l.left) * o.autoCropArea, (l.bottom - l.top) * o.autoCropArea);
            box = { ...size, left: l.left + (l.right - l.left - size.width) / 2, top: l.top + (l.bottom - l.top - size.height) / 2 };
        } else {
            box = null;
        }
        render();
    }

    function toNatural(b) {
        const s = scale();
        return { x: (b.left - image.x) / s, y: (b.top - image.y) / s, width: b.width / s, height: b.height / s };
    }

    function onLoad() {
        image.nw = img.naturalWidth;
        image.nh = img.naturalHeight;
        image.zoom = 1;
        ready = image.nw > 0 && image.nh > 0;
        layout(false);
    }

    function zoomAt(factor, px, py) {
        if (!ready || !o.zoomable) {
            return;
        }
        const old = scale();
        const next = clamp(image.zoom * factor, 0.1, 50);
        image.zoom = next;
        const s = scale();
        image.x = px - (px - image.x) * (s / old);
        image.y = py - (py - image.y) * (s / old);
        if (box && o.viewMode >= 1) {
            box = clampBox(box);
        }
        render();
    }

    function point(e) {
        const r = root.getBoundingClientRect();
        return { x: e.clientX - r.left, y: e.clientY - r.top };
    }

    // Resizes the box from the grabbed handle, the opposite side staying put.
    function resize(start, handle, dx, dy) {
        let { left, top, width, height } = start;
        const right = left + width;
        const bottom = top + height;
        if (handle.includes('e')) width = Math.max(MIN_BOX, width + dx);
        if (handle.includes('w')) width = Math.max(MIN_BOX, width - dx);
        if (handle.includes('s')) height = Math.max(MIN_BOX, height + dy);
        if (handle.includes('n')) height = Math.max(MIN_BOX, height - dy);
        if (!isNaN(o.aspectRatio)) {
            if (handle === 'n' || handle === 's') {
                width = height * o.aspectRatio;
            } else {
                height = width / o.aspectRatio;
            }
        }
        const l = limits();
        const maxWidth = handle.includes('w') ? right - l.left : handle.includes('e') ? l.right - left : l.right - l.left;
        const maxHeight = handle.includes('n') ? bottom - l.top : handle.includes('s') ? l.bottom - top : l.bottom - l.top;
        const size = fitRatio(width, height, maxWidth, maxHeight);
        width = size.width;
        height = size.height;
        left = handle.includes('w') ? right - width : handle.includes('e') ? left : start.left + (start.width - width) / 2;
        top = handle.includes('n') ? bottom - height : handle.includes('s') ? top : start.top + (start.height - height) / 2;
        return clampBox({ left, top, width, height });
    }

    const pointers = new Map();
    let action = null;

    function onPointerDown(e) {
        if (!ready || (e.pointerType === 'mouse' && e.button !== 0)) {
            return;
        }
        e.preventDefault();
        root.setPointerCapture(e.pointerId);
        const p = point(e);
        pointers.set(e.pointerId, p);
        if (pointers.size === 2 && o.zoomOnTouch) {
            const [a, b] = [...pointers.values()];
            action = { type: 'pinch', distance: Math.hypot(a.x - b.x, a.y - b.y) };
            return;
        }
        const handle = e.target.dataset && e.target.dataset.handle;
        if (handle && box) {
            action = { type: 'resize', handle, start: { ...box }, p };
        } else if (box && cropEl.contains(e.target) && o.cropBoxMovable) {
            action = { type: 'move-box', start: { ...box }, p };
        } else if (dragMode === 'move' && o.movable) {
            action = { type: 'move-image', x: image.x, y: image.y, p };
        } else if (dragMode === 'crop') {
            action = { type: 'draw', p };
        } else {
            action = null;
        }
    }

    function onPointerMove(e) {
        if (!pointers.has(e.pointerId) || !action) {
            return;
        }
        const p = point(e);
        pointers.set(e.pointerId, p);
        if (action.type === 'pinch') {
            const [a, b] = [...pointers.values()];
            const distance = Math.hypot(a.x - b.x, a.y - b.y);
            if (action.distance > 0) {
                zoomAt(distance / action.distance, (a.x + b.x) / 2, (a.y + b.y) / 2);
            }
            action.distance = distance;
            return;
        }
        const dx = p.x - action.p.x;
        const dy = p.y - action.p.y;
        if (action.type === 'resize') {
            box = resize(action.start, action.handle, dx, dy);
        } else if (action.type === 'move-box') {
            box = clampBox({ ...action.start, left: action.start.left + dx, top: action.start.top + dy });
        } else if (action.type === 'move-image') {
            image.x = action.x + dx;
            image.y = action.y + dy;
            if (box && o.viewMode >= 1) {
                box = clampBox(box);
            }
        } else if (action.type === 'draw' && (Math.abs(dx) > 2 || Math.abs(dy) > 2)) {
            const handle = (dy < 0 ? 'n' : 's') + (dx < 0 ? 'w' : 'e');
            const l = limits();
            const x = clamp(action.p.x, l.left, l.right);
            const y = clamp(action.p.y, l.top, l.bottom);
            box = resize({ left: x, top: y, width: 0, height: 0 }, handle, dx, dy);
        }
        render();
    }

    function onPointerUp(e) {
        pointers.delete(e.pointerId);
        if (pointers.size === 0) {
            action = null;
        }
    }

    function onWheel(e) {
        if (!ready || !o.zoomable || !o.zoomOnWheel) {
            return;
        }
        e.preventDefault();
        const p = point(e);
        zoomAt(e.deltaY < 0 ? 1.1 : 1 / 1.1, p.x, p.y);
    }

    function onDblClick() {
        if (o.toggleDragModeOnDblclick && dragMode !== 'none') {
            dragMode = dragMode === 'crop' ? 'move' : 'crop';
            root.style.cursor = dragMode === 'move' ? 'move' : 'crosshair';
        }
    }

    root.style.cursor = dragMode === 'move' ? 'move' : dragMode === 'crop' ? 'crosshair' : 'default';
    root.addEventListener('pointerdown', onPointerDown);
    root.addEventListener('pointermove', onPointerMove);
    root.addEventListener('pointerup', onPointerUp);
    root.addEventListener('pointercancel', onPointerUp);
    root.addEventListener('wheel', onWheel, { passive: false });
    root.addEventListener('dblclick', onDblClick);
    img.addEventListener('load', onLoad);
    const observer = o.responsive ? new ResizeObserver(() => layout(o.restore)) : null;
    if (observer) {
        observer.observe(root);
    }
    if (img.complete && img.naturalWidth > 0) {
        onLoad();
    }

    function whenLoaded() {
        if (ready && img.complete) {
            return Promise.resolve();
        }
        return new Promise((resolve, reject) => {
            img.addEventListener('load', () => resolve(), { once: true });
            img.addEventListener('error', () => reject(new Error('The image could not be loaded.')), { once: true });
        });
    }

    return {
        // Draws the boxed part of the image onto a canvas of width x height (one of them may be
        // left out: it follows from the box's ratio) and returns the canvas as a data URL.
        async getCroppedCanvasDataURL(canvasOptions, type, quality) {
            await whenLoaded();
            if (!box) {
                throw new Error('There is no crop box to cut out.');
            }
            const crop = toNatural(box);
            const ratio = crop.width / crop.height;
            let width = Number(canvasOptions && canvasOptions.width) || 0;
            let height = Number(canvasOptions && canvasOptions.height) || 0;
            if (width > 0 && !(height > 0)) {
                height = width / ratio;
            } else if (height > 0 && !(width > 0)) {
                width = height * ratio;
            } else if (!(width > 0)) {
                width = crop.width;
                height = crop.height;
            }
            const canvas = document.createElement('canvas');
            canvas.width = Math.max(1, Math.round(width));
            canvas.height = Math.max(1, Math.round(height));
            const ctx = canvas.getContext('2d');
            ctx.imageSmoothingEnabled = true;
            ctx.imageSmoothingQuality = 'high';

            // Only the part of the box that lies on the image is drawn; the rest stays transparent.
            const sx = Math.max(0, crop.x);
            const sy = Math.max(0, crop.y);
            const ex = Math.min(image.nw, crop.x + crop.width);
            const ey = Math.min(image.nh, crop.y + crop.height);
            if (ex > sx && ey > sy) {
                const kx = canvas.width / crop.width;
                const ky = canvas.height / crop.height;
                ctx.drawImage(img, sx, sy, ex - sx, ey - sy,
                    (sx - crop.x) * kx, (sy - crop.y) * ky, (ex - sx) * kx, (ey - sy) * ky);
            }
            return canvas.toDataURL(type || 'image/png', quality);
        },

        destroy() {
            if (observer) {
                observer.disconnect();
            }
            root.removeEventListener('pointerdown', onPointerDown);
            root.removeEventListener('pointermove', onPointerMove);
            root.removeEventListener('pointerup', onPointerUp);
            root.removeEventListener('pointercancel', onPointerUp);
            root.removeEventListener('wheel', onWheel);
            root.removeEventListener('dblclick', onDblClick);
            img.removeEventListener('load', onLoad);
            cropEl.remove();
        }
    };
}
