// Plain atlas viewer for the sky atlas demo page (imported as an ES module).
// The local version is the aladin-lite package's ES module, which the start puts beside this
// script's folder (lib/aladin-lite); the others come from their published address. This page only
// loads one and starts one viewer in the given container.

const STABLE_VERSION = '3.6.5';
const LOCAL_VERSION = '3.8.2';
const LOCAL_URL = new URL('../lib/aladin-lite/aladin.js', import.meta.url).href;
const JQUERY_URL = 'https://code.jquery.com/jquery-1.12.1.min.js';
const SURVEY = 'P/DSS2/color';
const TARGET = '10.6847083 41.26875';
const FOV = 4;

const loadedScripts = new Map(); // url -> Promise

function buildUrl(version) {
    if (version === LOCAL_VERSION) {
        return LOCAL_URL;
    }
    return `https://aladin.cds.unistra.fr/AladinLite/api/v3/${version || STABLE_VERSION}/aladin.js`;
}

function loadScript(url) {
    if (!loadedScripts.has(url)) {
        loadedScripts.set(url, url === LOCAL_URL ? import(url).then(module => { window.A = module.default; }, err => {
            loadedScripts.delete(url);
            throw new Error(`Could not load ${url}: ${err.message}`);
        }) : new Promise((resolve, reject) => {
            const script = document.createElement('script');
            script.src = url;
            script.async = true;
            script.onload = () => resolve();
            script.onerror = () => {
                loadedScripts.delete(url);
                script.remove();
                reject(new Error(`Could not load ${url}`));
            };
            document.head.appendChild(script);
        }));
    }
    return loadedScripts.get(url);
}

function baseResult(version, buildUrl) {
    return {
        success: false,
        version,
        message: '',
        buildUrl,
        jqueryUrl: JQUERY_URL,
        survey: SURVEY,
        target: TARGET,
        fov: FOV,
        userAgent: navigator.userAgent,
        platform: navigator.platform || '',
        hasNamespace: typeof window.A !== 'undefined',
        hasAladinFactory: !!(window.A && typeof window.A.aladin === 'function'),
        hasInitPromise: !!(window.A && window.A.init && typeof window.A.init.then === 'function'),
        hiddenAladinError: ''
    };
}

export async function initializeAladinV3Demo(containerId, options) {
    const version = (options && options.version) || STABLE_VERSION;
    const url = buildUrl(version);
    const result = baseResult(version, url);
    const container = document.getElementById(containerId);
    if (!container) {
        result.message = `Container ${containerId} not found`;
        return result;
    }

    try {
        await loadScript(url);
        Object.assign(result, baseResult(version, url));
        if (!result.hasNamespace) {
            result.message = 'The viewer script loaded but defined no A namespace';
            return result;
        }
        if (result.hasInitPromise) {
            await window.A.init;
        }
        const aladin = window.A.aladin(container, { survey: SURVEY, target: TARGET, fov: FOV });
        container.aladinInstance = aladin;
        container.dataset.aladinView = 'demo';
        result.success = true;
        result.message = `Viewer ${version} started`;
    } catch (err) {
        result.message = err && err.message ? err.message : String(err);
        result.hiddenAladinError = err && err.stack ? String(err.stack) : '';
    }
    return result;
}

export function destroyAladinV3Demo(containerId) {
    const container = document.getElementById(containerId);
    if (!container) {
        return;
    }
    delete container.aladinInstance;
    delete container.dataset.aladinView;
    container.replaceChildren();
}
