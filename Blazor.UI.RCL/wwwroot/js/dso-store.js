// Offline deep-sky catalogue kept in IndexedDB, and the calculations done over it in the page.
// Loaded as a plain script: _content/Blazor.UI.RCL/js/dso-store.js
(function (global) {
    'use strict';

    const DB_NAME = 'dso-offline-store';
    const OBJECTS = 'objects';
    const METADATA = 'metadata';
    const VERSION_KEY = 'databaseVersion';

    // ------------------------------------------------------------ astronomy (pure)

    const RAD = Math.PI / 180;
    const norm360 = x => ((x % 360) + 360) % 360;

    const julianDay = ms => ms / 86400000 + 2440587.5;

    // Greenwich mean sidereal time in degrees.
    function gmst(jd) {
        const d = jd - 2451545.0;
        const t = d / 36525;
        return norm360(280.46061837 + 360.98564736629 * d + 0.000387933 * t * t - t * t * t / 38710000);
    }

    // Altitude and azimuth (from north through east) in degrees of (ra, dec) degrees, for an
    // observer at lat/lon degrees (east positive).
    function altAz(raDeg, decDeg, latDeg, lonDeg, jd) {
        const ha = (gmst(jd) + lonDeg - raDeg) * RAD;
        const dec = decDeg * RAD;
        const lat = latDeg * RAD;
        const sinAlt = Math.sin(lat) * Math.sin(dec) + Math.cos(lat) * Math.cos(dec) * Math.cos(ha);
        const alt = Math.asin(Math.max(-1, Math.min(1, sinAlt)));
        const az = Math.atan2(-Math.sin(ha) * Math.cos(dec), Math.sin(dec) * Math.cos(lat) - Math.cos(dec) * Math.sin(lat) * Math.cos(ha));
        return { altitude: alt / RAD, azimuth: norm360(az / RAD) };
    }

    // Great-circle separation in degrees.
    function separation(ra1, dec1, ra2, dec2) {
        const a = Math.sin(dec1 * RAD) * Math.sin(dec2 * RAD) + Math.cos(dec1 * RAD) * Math.cos(dec2 * RAD) * Math.cos((ra1 - ra2) * RAD);
        return Math.acos(Math.max(-1, Math.min(1, a))) / RAD;
    }

    function eclipticToEquatorial(lambda, beta, jd) {
        const eps = (23.439291 - 0.0130042 * (jd - 2451545.0) / 36525) * RAD;
        const l = lambda * RAD;
        const b = beta * RAD;
        const ra = Math.atan2(Math.sin(l) * Math.cos(eps) - Math.tan(b) * Math.sin(eps), Math.cos(l));
        const dec = Math.asin(Math.sin(b) * Math.cos(eps) + Math.cos(b) * Math.sin(eps) * Math.sin(l));
        return { ra: norm360(ra / RAD), dec: dec / RAD };
    }

    // Low-precision apparent longitude of the Sun (degrees).
    function sunLongitude(jd) {
        const d = jd - 2451545.0;
        const g = norm360(357.528 + 0.9856003 * d) * RAD;
        return norm360(280.460 + 0.9856474 * d + 1.915 * Math.sin(g) + 0.020 * Math.sin(2 * g));
    }

    // Low-precision geocentric Moon: ecliptic longitude/latitude, horizontal parallax (degrees).
    function moonEcliptic(jd) {
        const t = (jd - 2451545.0) / 36525;
        const s = x => Math.sin(norm360(x) * RAD);
        const c = x => Math.cos(norm360(x) * RAD);
        const lambda = 218.32 + 481267.881 * t
            + 6.29 * s(135.0 + 477198.87 * t) - 1.27 * s(259.3 - 413335.36 * t)
            + 0.66 * s(235.7 + 890534.22 * t) + 0.21 * s(269.9 + 954397.74 * t)
            - 0.19 * s(357.5 + 35999.05 * t) - 0.11 * s(186.5 + 966404.03 * t);
        const beta = 5.13 * s(93.3 + 483202.02 * t) + 0.28 * s(228.2 + 960400.89 * t)
            - 0.28 * s(318.3 + 6003.15 * t) - 0.17 * s(217.6 - 407332.21 * t);
        const parallax = 0.9508 + 0.0518 * c(135.0 + 477198.87 * t) + 0.0095 * c(259.3 - 413335.36 * t)
            + 0.0078 * c(235.7 + 890534.22 * t) + 0.0028 * c(269.9 + 954397.74 * t);
        return { lambda: norm360(lambda), beta, parallax };
    }

    // Moon position for the observer: altitude (parallax applied), azimuth, illuminated
    // fraction 0..1, and its equatorial coordinates.
    function moonPosition(latDeg, lonDeg, jd) {
        const m = moonEcliptic(jd);
        const eq = eclipticToEquatorial(m.lambda, m.beta, jd);
        const h = altAz(eq.ra, eq.dec, latDeg, lonDeg, jd);
        const elongation = Math.acos(Math.cos(m.beta * RAD) * Math.cos((m.lambda - sunLongitude(jd)) * RAD));
        return {
            altitude: h.altitude - m.parallax * Math.cos(h.altitude * RAD),
            azimuth: h.azimuth,
            illuminatedFraction: (1 - Math.cos(elongation)) / 2,
            ra: eq.ra,
            dec: eq.dec
        };
    }

    // ISO time to epoch ms. A time without zone is the observatory's wall clock, turned into UTC
    // with the offset (minutes east of UTC).
    function toUtcMs(iso, offsetMinutes) {
        if (/([zZ]|[+-]\d\d:?\d\d)$/.test(iso)) {
            return Date.parse(iso);
        }
        const m = /^(\d{4})-(\d\d)-(\d\d)T(\d\d):(\d\d)(?::(\d\d)(\.\d+)?)?/.exec(iso);
        if (!m) {
            return NaN;
        }
        const wall = Date.UTC(+m[1], +m[2] - 1, +m[3], +m[4], +m[5], +(m[6] || 0), Math.round(parseFloat(m[7] || 0) * 1000));
        return wall - (offsetMinutes || 0) * 60000;
    }

    // Altitude curves with the Moon for each target over the window, in UTC.
    function calculateBatchChartData(request) {
        const obs = request.observer || {};
        const offset = obs.observatoryTimezoneOffsetMinutes || 0;
        const start = toUtcMs(request.startTime, offset);
        const end = toUtcMs(request.endTime, offset);
        const step = Math.max(1, request.stepMinutes || 15) * 60000;
        const times = [];
        for (let t = start; t <= end; t += step) {
            times.push(t);
        }
        const moons = times.map(t => moonPosition(obs.observerLat, obs.observerLon, julianDay(t)));
        const results = {};
        for (const target of request.dsoTargets || []) {
            results[target.dsoId] = {
                dataPoints: times.map((t, i) => {
                    const jd = julianDay(t);
                    const pos = altAz(target.ra, target.dec, obs.observerLat, obs.observerLon, jd);
                    const moon = moons[i];
                    return {
                        time: new Date(t).toISOString(),
                        altitude: pos.altitude,
                        azimuth: pos.azimuth,
                        angularDistanceToMoon: separation(target.ra, target.dec, moon.ra, moon.dec),
                        moonPosition: { altitude: moon.altitude, azimuth: moon.azimuth, illuminatedFraction: moon.illuminatedFraction }
                    };
                })
            };
        }
        return { results };
    }

    // ------------------------------------------------------------ filtering (pure)

    const lowerSet = list => (Array.isArray(list) && list.length ? new Set(list.map(v => String(v).toLowerCase())) : null);
    const compact = s => String(s || '').toLowerCase().replace(/[\s_-]+/g, '');

    // The filter fields the search payloads carry; a missing field filters nothing.
    function matchesFilter(o, f) {
        const constellations = lowerSet(f.Constellations);
        if (constellations && !constellations.has(String(o.Constellation || '').toLowerCase())) {
            return false;
        }
        const types = lowerSet(f.ObjectTypes);
        if (types && !types.has(String(o.BaseType || '').toLowerCase())) {
            return false;
        }
        if (Array.isArray(f.Catalogs) && f.Catalogs.length) {
            const id = compact(o.Identifier);
            if (!f.Catalogs.some(cat => id.startsWith(compact(cat)))) {
                return false;
            }
        }
        if (f.MinMagnitude != null || f.MaxMagnitude != null) {
            if (o.MagnitudeV == null) {
                if (f.IncludeUnknownMagnitude === false) return false;
            } else if ((f.MinMagnitude != null && o.MagnitudeV < f.MinMagnitude) || (f.MaxMagnitude != null && o.MagnitudeV > f.MaxMagnitude)) {
                return false;
            }
        }
        if (f.MinSize != null || f.MaxSize != null) {
            if (o.SizeMaxArcmin == null) {
                if (f.IncludeUnknownSize === false) return false;
            } else if ((f.MinSize != null && o.SizeMaxArcmin < f.MinSize) || (f.MaxSize != null && o.SizeMaxArcmin > f.MaxSize)) {
                return false;
            }
        }
        if (f.SearchTerm && String(f.SearchTerm).trim()) {
            const haystack = `${o.Identifier || ''} ${o.CombinedSearchVector || ''}`.toLowerCase();
            const words = String(f.SearchTerm).toLowerCase().split(/\s+/).filter(Boolean);
            if (!words.every(w => haystack.includes(w)) && !compact(o.Identifier).includes(compact(f.SearchTerm))) {
                return false;
            }
        }
        return true;
    }

    // Objects within the radius (degrees) of the centre (RA in hours), nearest first unless
    // asked otherwise, at most PageSize, each with _distanceDegrees.
    function findNearby(objects, f) {
        const near = f.SearchNearby || {};
        const centerRa = (near.CenterRA || 0) * 15;
        const centerDec = near.CenterDec || 0;
        const radius = near.SearchRadiusDegrees || 0;
        const excluded = new Set(String(f.ExcludeIdsCsv || '').split(',').map(s => s.trim().toLowerCase()).filter(Boolean));
        const found = [];
        for (const o of objects) {
            if (excluded.has(String(o.Id).toLowerCase())) continue;
            if (Math.abs(o.Declination - centerDec) > radius) continue;
            const distance = separation(centerRa, centerDec, o.RightAscension, o.Declination);
            if (distance <= radius && matchesFilter(o, f)) {
                found.push(Object.assign({}, o, { _distanceDegrees: distance }));
            }
        }
        const sign = near.SortByDistanceAscending === false ? -1 : 1;
        found.sort((a, b) => sign * (a._distanceDegrees - b._distanceDegrees));
        return f.PageSize > 0 ? found.slice(0, f.PageSize) : found;
    }

    // ------------------------------------------------------------ IndexedDB

    let dbPromise = null;
    let objectsCache = null; // array read from the store; dropped on every write
    let staging = null;      // objects of the store run in progress

    function openDb() {
        if (!dbPromise) {
            dbPromise = new Promise((resolve, reject) => {
                const request = indexedDB.open(DB_NAME, 1);
                request.onupgradeneeded = () => {
                    const db = request.result;
                    if (!db.objectStoreNames.contains(OBJECTS)) db.createObjectStore(OBJECTS, { keyPath: 'Id' });
                    if (!db.objectStoreNames.contains(METADATA)) db.createObjectStore(METADATA);
                };
                request.onsuccess = () => resolve(request.result);
                request.onerror = () => { dbPromise = null; reject(request.error); };
            });
        }
        return dbPromise;
    }

    // Runs work(stores) in one transaction; resolves with what work returned (a request's
    // result is read once the transaction completes).
    async function tx(storeNames, mode, work) {
        const db = await openDb();
        return new Promise((resolve, reject) => {
            const t = db.transaction(storeNames, mode);
            const stores = [].concat(storeNames).map(n => t.objectStore(n));
            const out = work(...stores);
            t.oncomplete = () => resolve(out && typeof out === 'object' && 'result' in out && 'readyState' in out ? out.result : out);
            t.onerror = () => reject(t.error);
            t.onabort = () => reject(t.error || new Error('Transaction aborted'));
        });
    }

    async function allObjects() {
        if (!objectsCache) {
            objectsCache = await tx(OBJECTS, 'readonly', s => s.getAll());
        }
        return objectsCache;
    }

    global.initializeDsoIndexedDb = async function () {
        await openDb();
    };

    global.getDsoObjectCount = function () {
        return tx(OBJECTS, 'readonly', s => s.count());
    };

    global.hasDsoObjects = async function () {
        return (await global.getDsoObjectCount()) > 0;
    };

    global.getDsoObjects = async function () {
        return JSON.stringify(await allObjects());
    };

    global.getDsoVersion = async function () {
        const v = await tx(METADATA, 'readonly', s => s.get(VERSION_KEY));
        return v == null ? null : String(v);
    };

    global.setDsoVersion = function (version) {
        return tx(METADATA, 'readwrite', s => { s.put(version, VERSION_KEY); }).then(() => undefined);
    };

    // Removes the catalogue and its version.
    global.clearDsoObjects = async function () {
        staging = null;
        objectsCache = null;
        await tx([OBJECTS, METADATA], 'readwrite', (objects, meta) => { objects.clear(); meta.delete(VERSION_KEY); });
    };

    // A store run: begin, chunks (JSON arrays at their offsets), complete. The stored catalogue
    // is replaced only at completion, in one transaction.
    global.beginDsoObjectsStore = function (totalCount) {
        staging = new Array(Math.max(0, totalCount | 0));
    };

    global.appendDsoObjectsChunk = function (chunkJson, offset, totalCount) {
        if (!staging) {
            staging = new Array(Math.max(0, totalCount | 0));
        }
        const chunk = JSON.parse(chunkJson || '[]');
        for (let i = 0; i < chunk.length; i++) {
            staging[offset + i] = chunk[i];
        }
        return Math.min(staging.length, offset + chunk.length);
    };

    // Returns the number of objects now stored.
    global.completeDsoObjectsStore = async function (expectedCount) {
        const items = (staging || []).filter(Boolean);
        staging = null;
        if (items.length !== expectedCount) {
            return items.length;
        }
        objectsCache = null;
        await tx(OBJECTS, 'readwrite', s => {
            s.clear();
            for (const item of items) s.put(item);
        });
        return global.getDsoObjectCount();
    };

    global.abortDsoObjectsStore = function () {
        staging = null;
    };

    global.getDsoMetadataValue = async function (key) {
        const v = await tx(METADATA, 'readonly', s => s.get(key));
        return v == null ? null : v;
    };

    global.setDsoMetadataValue = function (key, value) {
        return tx(METADATA, 'readwrite', s => { s.put(value, key); }).then(() => undefined);
    };

    global.removeDsoMetadataValue = function (key) {
        return tx(METADATA, 'readwrite', s => { s.delete(key); }).then(() => undefined);
    };

    global.removeDsoMetadataValuesByPrefix = function (prefix) {
        return tx(METADATA, 'readwrite', s => { s.delete(IDBKeyRange.bound(prefix, prefix + '\uffff')); }).then(() => undefined);
    };

    // Text of the page's loading indicator, when it has one.
    global.setLoadingText = function (text) {
        const el = document.getElementById('loading-text');
        if (el) {
            el.textContent = text;
        }
    };

    // ------------------------------------------------------------ searches over the store

    global.isDsoWorkerSupported = function () {
        return typeof indexedDB !== 'undefined';
    };

    // Starts a nearby search over the stored catalogue and returns its id at once; the objects
    // arrive in batches through OnNearbyBatch(batchJson, startIndex, totalCount). An empty id
    // means the store holds no catalogue, so the caller searches by its own means.
    global.dsoWorkerSearchNearbyStream = async function (payloadJson, dotNetRef) {
        const filter = JSON.parse(payloadJson || '{}');
        const objects = await allObjects();
        if (!objects.length) {
            return '';
        }
        const requestId = `nearby-${Date.now().toString(36)}-${Math.random().toString(36).slice(2, 8)}`;
        setTimeout(async () => {
            const found = findNearby(objects, filter);
            const batch = 10;
            for (let i = 0; i < found.length; i += batch) {
                try {
                    await dotNetRef.invokeMethodAsync('OnNearbyBatch', JSON.stringify(found.slice(i, i + batch)), i, found.length);
                } catch (err) {
                    return; // the component is gone
                }
            }
        }, 0);
        return requestId;
    };

    global.dsoWorkerCalculateBatchChartData = function (requestJson) {
        return JSON.stringify(calculateBatchChartData(JSON.parse(requestJson)));
    };

    // The paged catalogue searches are left to the service's own search: the sort orders it
    // offers are defined there, so the page declines (an error for the plain search, an empty
    // answer for the observability search, the two signals the service falls back on).
    global.dsoWorkerSearch = function () {
        throw new Error('Catalogue search runs in the service');
    };

    global.dsoWorkerSearchWithObservability = function () {
        return '';
    };
})(window);
