// Sky atlas viewer (imported as an ES module by the sky atlas component).
// The viewer is the aladin-lite package's ES module, which the start puts beside this script's
// folder (lib/aladin-lite); it is kept as window.A, where app.js finds it for the image overlays,
// and one viewer is kept on each container element (aladinInstance).

const VIEWER_URL = new URL('../lib/aladin-lite/aladin.js', import.meta.url).href;
const DEFAULT_SURVEY = 'P/DSS2/color';

let viewerScript = null;

function loadViewerScript() {
    if (!viewerScript) {
        viewerScript = import(VIEWER_URL).then(module => { window.A = module.default; }, err => {
            viewerScript = null;
            throw new Error(`Could not load ${VIEWER_URL}: ${err.message}`);
        });
    }
    return viewerScript;
}

function viewer(containerId) {
    const container = document.getElementById(containerId);
    return container ? container.aladinInstance || null : null;
}

// Starts the viewer centred on (ra, dec) in degrees with the field of view in degrees; returns
// whether it started. The centre is reported back through OnAtlasCenterChanged.
export async function initializeSkyAtlas(containerId, options, dotNetRef) {
    const container = document.getElementById(containerId);
    if (!container) {
        return false;
    }
    await loadViewerScript();
    if (!window.A || typeof window.A.aladin !== 'function') {
        return false;
    }
    if (window.A.init && typeof window.A.init.then === 'function') {
        await window.A.init;
    }
    const opts = options || {};
    const aladin = window.A.aladin(container, {
        survey: opts.survey || DEFAULT_SURVEY,
        target: `${opts.ra || 0} ${opts.dec || 0}`,
        fov: opts.fov || 3,
        showCooGrid: !!opts.showGrid,
        showReticle: opts.showReticle !== false
    });
    container.aladinInstance = aladin;
    container.dataset.aladinView = 'atlas';
    container.overlayLayer = null;
    container.markerLayer = null;
    if (dotNetRef && typeof aladin.on === 'function') {
        aladin.on('positionChanged', e => {
            if (e && e.dragging && !opts.liveCenter) {
                return;
            }
            const pos = aladin.getRaDec();
            const fov = typeof aladin.getFov === 'function' ? aladin.getFov()[0] : 0;
            dotNetRef.invokeMethodAsync('OnAtlasCenterChanged', pos[0], pos[1], fov).catch(() => { });
        });
    }
    return true;
}

export function gotoSkyAtlasPosition(containerId, ra, dec, fov) {
    const aladin = viewer(containerId);
    if (!aladin) {
        return;
    }
    aladin.gotoRaDec(ra, dec);
    if (fov && typeof aladin.setFoV === 'function') {
        aladin.setFoV(fov);
    }
}

// [ra, dec] in degrees of the view centre, or null without a viewer.
export function getSkyAtlasCenter(containerId) {
    const aladin = viewer(containerId);
    if (!aladin) {
        return null;
    }
    const pos = aladin.getRaDec();
    return pos ? [pos[0], pos[1]] : null;
}

// Corners of a width x height (degrees) frame centred on (ra, dec), turned by rotation degrees.
function frameCorners(ra, dec, widthDeg, heightDeg, rotation) {
    const rad = Math.PI / 180;
    const cos = Math.cos(rotation * rad);
    const sin = Math.sin(rotation * rad);
    const cosDec = Math.max(Math.cos(dec * rad), 1e-6);
    return [[-1, -1], [1, -1], [1, 1], [-1, 1]].map(([sx, sy]) => {
        const x = sx * widthDeg / 2;
        const y = sy * heightDeg / 2;
        const dx = x * cos - y * sin;
        const dy = x * sin + y * cos;
        return [ra - dx / cosDec, dec + dy];
    });
}

// Draws the equipment frames (width/height in arcminutes); a frame with a locked position in
// positions[id] ([ra, dec] degrees) stays there, the others sit at the view centre.
export function setSkyAtlasEquipmentOverlays(containerId, overlays, positions) {
    const container = document.getElementById(containerId);
    const aladin = viewer(containerId);
    if (!container || !aladin || !window.A) {
        return 0;
    }
    if (container.overlayLayer) {
        container.overlayLayer.removeAll();
    } else {
        container.overlayLayer = window.A.graphicOverlay({ name: 'Equipment' });
        aladin.addOverlay(container.overlayLayer);
    }
    const centre = aladin.getRaDec();
    let drawn = 0;
    for (const overlay of overlays || []) {
        if (!overlay.isVisible || !(overlay.width > 0) || !(overlay.height > 0)) {
            continue;
        }
        const pos = (positions && positions[overlay.id]) || centre;
        const corners = frameCorners(pos[0], pos[1], overlay.width / 60, overlay.height / 60, overlay.rotation || 0);
        container.overlayLayer.addFootprints([window.A.polygon(corners, { color: overlay.color || '#38bdf8', lineWidth: 2 })]);
        drawn++;
    }
    return drawn;
}

// Marks the given objects ({name, ra, dec} in degrees) on the atlas.
export function setSkyAtlasMarkers(containerId, markers) {
    const container = document.getElementById(containerId);
    const aladin = viewer(containerId);
    if (!container || !aladin || !window.A) {
        return;
    }
    if (container.markerLayer) {
        container.markerLayer.removeAll();
    } else {
        container.markerLayer = window.A.catalog({ name: 'Targets', sourceSize: 14, color: '#f59e0b' });
        aladin.addCatalog(container.markerLayer);
    }
    container.markerLayer.addSources((markers || []).map(m => window.A.marker(m.ra, m.dec, { popupTitle: m.name })));
}

export function destroySkyAtlas(containerId) {
    const container = document.getElementById(containerId);
    if (!container) {
        return;
    }
    delete container.aladinInstance;
    delete container.dataset.aladinView;
    container.overlayLayer = null;
    container.markerLayer = null;
    container.replaceChildren();
}
