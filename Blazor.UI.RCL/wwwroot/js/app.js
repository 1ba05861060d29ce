// Page-wide functions the components and services call through IJSRuntime.
// Loaded as a plain script: _content/Blazor.UI.RCL/js/app.js
(function () {
    'use strict';

    const byId = id => (id ? document.getElementById(id) : null);

    // ---------------------------------------------------------------- scrolling

    window.scrollToElement = function (elementId) {
        const el = byId(elementId);
        if (el) {
            el.scrollIntoView({ behavior: 'smooth', block: 'start' });
        }
    };

    // Scrolls to the element and marks it with the class for a moment; false when it is missing.
    window.scrollToElementAndHighlight = function (elementId, highlightClass) {
        const el = byId(elementId);
        if (!el) {
            return false;
        }
        el.scrollIntoView({ behavior: 'smooth', block: 'center' });
        if (highlightClass) {
            el.classList.add(highlightClass);
            setTimeout(() => el.classList.remove(highlightClass), 2500);
        }
        return true;
    };

    function scrollParentOf(el) {
        for (let p = el.parentElement; p; p = p.parentElement) {
            const style = getComputedStyle(p);
            if (/(auto|scroll)/.test(style.overflowY) && p.scrollHeight > p.clientHeight) {
                return p;
            }
        }
        return document.scrollingElement || document.documentElement;
    }

    // Scrolls the element's scroll container so the element sits below the sticky element
    // (when a selector is given) plus the offset in pixels.
    window.scrollToElementWithStickyOffset = function (elementId, stickySelector, offset) {
        const el = byId(elementId);
        if (!el) {
            return;
        }
        const container = scrollParentOf(el);
        const sticky = stickySelector ? document.querySelector(stickySelector) : null;
        const stickyHeight = sticky ? sticky.getBoundingClientRect().height : 0;
        const containerTop = container === document.scrollingElement || container === document.documentElement
            ? 0
            : container.getBoundingClientRect().top;
        const delta = el.getBoundingClientRect().top - containerTop - stickyHeight - (offset || 0);
        container.scrollTo({ top: container.scrollTop + delta, behavior: 'smooth' });
    };

    window.getScrollPosition = function (elementId) {
        const el = byId(elementId);
        return Math.round(el ? el.scrollTop : window.scrollY);
    };

    window.setScrollPosition = function (elementId, position) {
        const el = byId(elementId);
        if (el) {
            el.scrollTop = position;
        } else {
            window.scrollTo(0, position);
        }
    };

    // Lets the browser treat the area as its own scroll layer.
    window.optimizeScrollPerformance = function (elementId) {
        const el = byId(elementId);
        if (el) {
            el.style.willChange = 'scroll-position';
            el.style.overscrollBehavior = 'contain';
        }
    };

    window.resetElementAndAncestorScrollPositions = function (elementId) {
        for (let el = byId(elementId); el; el = el.parentElement) {
            el.scrollTop = 0;
            el.scrollLeft = 0;
        }
        window.scrollTo(0, 0);
    };

    window.communityMessagesScrollToBottom = function (container) {
        if (container) {
            container.scrollTop = container.scrollHeight;
        }
    };

    window.communityMessagesScrollChildIntoView = function (container, selector) {
        if (!container) {
            return;
        }
        const child = container.querySelector(selector);
        if (!child) {
            container.scrollTop = container.scrollHeight;
            return;
        }
        container.scrollTop += child.getBoundingClientRect().top - container.getBoundingClientRect().top;
    };

    // ---------------------------------------------------------------- layout and elements

    window.isMobileScreen = function () {
        return window.innerWidth < 768;
    };

    window.getElementRect = function (element) {
        if (!element || !element.getBoundingClientRect) {
            return null;
        }
        const r = element.getBoundingClientRect();
        return { left: r.left, top: r.top, right: r.right, bottom: r.bottom, width: r.width, height: r.height, x: r.x, y: r.y };
    };

    // The element is moved under <body> (so fixed overlays escape clipping parents) and later
    // put back into the host element it was taken from.
    window.moveElementToBody = function (elementId, hostId) {
        const el = byId(elementId);
        if (el && el.parentElement !== document.body) {
            el.dataset.homeHostId = hostId || (el.parentElement && el.parentElement.id) || '';
            document.body.appendChild(el);
        }
    };

    window.restoreElementToParent = function (elementId, hostId) {
        const el = byId(elementId);
        const host = byId(hostId || (el && el.dataset.homeHostId));
        if (el && host && el.parentElement !== host) {
            host.appendChild(el);
        }
    };

    // The plan column (aside) is kept no taller than the left column beside it.
    window.syncCommunityTargetDetailImagingPlanHeight = function (left, aside) {
        if (!left || !aside) {
            return;
        }
        aside.style.maxHeight = window.innerWidth >= 1024 ? `${Math.round(left.getBoundingClientRect().height)}px` : '';
    };

    window.showDialog = function (dialog) {
        if (!dialog) {
            return;
        }
        if (typeof dialog.showModal === 'function') {
            if (!dialog.open) {
                dialog.showModal();
            }
        } else {
            dialog.style.display = 'block';
        }
    };

    window.closeDialog = function (dialog) {
        if (!dialog) {
            return;
        }
        if (typeof dialog.close === 'function') {
            if (dialog.open) {
                dialog.close();
            }
        } else {
            dialog.style.display = 'none';
        }
    };

    // ---------------------------------------------------------------- dropdown menu

    const dropdowns = new Map(); // menu element -> { place }

    // Places the (fixed) menu under the trigger, its left or right edge on the trigger's, kept
    // inside the viewport, and follows the trigger while the page scrolls or resizes.
    window.setupAmDropdownMenu = function (trigger, menu, alignment, offset) {
        if (!trigger || !menu) {
            return;
        }
        const gap = offset || 0;
        const place = () => {
            const t = trigger.getBoundingClientRect();
            const m = menu.getBoundingClientRect();
            let left = alignment === 'left' ? t.left : t.right - m.width;
            left = Math.max(gap, Math.min(left, window.innerWidth - m.width - gap));
            let top = t.bottom + gap;
            if (top + m.height > window.innerHeight - gap && t.top - gap - m.height >= gap) {
                top = t.top - gap - m.height;
            }
            menu.style.position = 'fixed';
            menu.style.left = `${Math.round(left)}px`;
            menu.style.top = `${Math.round(top)}px`;
        };
        place();
        window.addEventListener('scroll', place, true);
        window.addEventListener('resize', place);
        dropdowns.set(menu, { place });
    };

    window.teardownAmDropdownMenu = function (menuId, wrapperId) {
        const menu = byId(menuId);
        if (menu) {
            const entry = dropdowns.get(menu);
            if (entry) {
                window.removeEventListener('scroll', entry.place, true);
                window.removeEventListener('resize', entry.place);
                dropdowns.delete(menu);
            }
        }
        window.restoreElementToParent(menuId, wrapperId);
    };

    // ---------------------------------------------------------------- observers and listeners

    const intersectionObservers = new Map();

    window.setupIntersectionObserver = function (element, dotNetRef, threshold) {
        if (!element) {
            return;
        }
        window.cleanupIntersectionObserver(element);
        const observer = new IntersectionObserver(entries => {
            for (const entry of entries) {
                dotNetRef.invokeMethodAsync('OnIntersectionChanged', entry.isIntersecting).catch(() => { });
            }
        }, { threshold: threshold || 0 });
        observer.observe(element);
        intersectionObservers.set(element, observer);
    };

    window.cleanupIntersectionObserver = function (element) {
        const observer = intersectionObservers.get(element);
        if (observer) {
            observer.disconnect();
            intersectionObservers.delete(element);
        }
    };

    let resizeListener = null;

    window.setupResizeListener = function (dotNetRef) {
        window.cleanupResizeListener();
        let timer = 0;
        resizeListener = () => {
            clearTimeout(timer);
            timer = setTimeout(() => dotNetRef.invokeMethodAsync('OnWindowResize').catch(() => { }), 150);
        };
        window.addEventListener('resize', resizeListener);
    };

    window.cleanupResizeListener = function () {
        if (resizeListener) {
            window.removeEventListener('resize', resizeListener);
            resizeListener = null;
        }
    };

    let stickyListener = null;
    const STICKY_AFTER_PX = 80;

    // Reports whether the search filter should stick, i.e. whether the results area or the
    // page has scrolled past the threshold; only changes are reported.
    window.setupStickyFilterListener = function (dotNetRef) {
        window.cleanupStickyFilterListener();
        let last = null;
        stickyListener = () => {
            const area = byId('mainContentArea');
            const scrolled = Math.max(area ? area.scrollTop : 0, window.scrollY || 0);
            const sticky = scrolled > STICKY_AFTER_PX;
            if (sticky !== last) {
                last = sticky;
                dotNetRef.invokeMethodAsync('OnScrollPositionChanged', sticky).catch(() => { });
            }
        };
        document.addEventListener('scroll', stickyListener, { capture: true, passive: true });
    };

    window.cleanupStickyFilterListener = function () {
        if (stickyListener) {
            document.removeEventListener('scroll', stickyListener, { capture: true });
            stickyListener = null;
        }
    };

    // ---------------------------------------------------------------- text areas

    // The "@word" the caret is in: Query is the word without "@", ReplaceStart the index of the
    // "@" and ReplaceEnd the caret. Null when the caret is not in a mention.
    window.getTextareaMentionContext = function (textarea, value) {
        const text = value != null ? value : (textarea ? textarea.value : '');
        const caret = textarea && typeof textarea.selectionStart === 'number' ? textarea.selectionStart : text.length;
        const before = text.slice(0, caret);
        const match = /(^|\s)@([^\s@]*)$/.exec(before);
        if (!match) {
            return null;
        }
        const start = caret - match[2].length - 1;
        return { query: match[2], replaceStart: start, replaceEnd: caret };
    };

    window.setTextareaCursorPosition = function (textarea, position) {
        if (!textarea) {
            return;
        }
        textarea.focus();
        textarea.setSelectionRange(position, position);
    };

    // ---------------------------------------------------------------- clipboard, share, files

    async function copyText(text) {
        if (navigator.clipboard && window.isSecureContext !== false) {
            try {
                await navigator.clipboard.writeText(text);
                return { success: true, method: 'clipboard' };
            } catch (err) {
                // falls through to the selection copy
            }
        }
        const area = document.createElement('textarea');
        area.value = text;
        area.setAttribute('readonly', '');
        area.style.position = 'fixed';
        area.style.opacity = '0';
        document.body.appendChild(area);
        area.select();
        let ok = false;
        let error = null;
        try {
            ok = document.execCommand('copy');
        } catch (err) {
            error = String(err && err.message || err);
        }
        area.remove();
        return ok ? { success: true, method: 'execCommand' } : { success: false, method: 'none', error: error || 'Copy was refused' };
    }

    window.copyTextToClipboard = function (text) {
        return copyText(text == null ? '' : String(text));
    };

    window.shareContent = async function (data) {
        if (navigator.share) {
            try {
                await navigator.share(data);
                return { success: true, cancelled: false, method: 'share' };
            } catch (err) {
                if (err && err.name === 'AbortError') {
                    return { success: false, cancelled: true, method: 'share' };
                }
            }
        }
        const result = await copyText((data && (data.url || data.text)) || '');
        return { success: result.success, cancelled: false, method: result.method, error: result.error || null };
    };

    window.downloadFile = function (fileName, base64, mimeType) {
        const binary = atob(base64 || '');
        const bytes = new Uint8Array(binary.length);
        for (let i = 0; i < binary.length; i++) {
            bytes[i] = binary.charCodeAt(i);
        }
        const url = URL.createObjectURL(new Blob([bytes], { type: mimeType || 'application/octet-stream' }));
        const link = document.createElement('a');
        link.href = url;
        link.download = fileName || 'download';
        document.body.appendChild(link);
        link.click();
        link.remove();
        setTimeout(() => URL.revokeObjectURL(url), 10000);
    };

    window.astroManager = window.astroManager || {};
    window.astroManager.createObjectUrlFromBytes = function (bytes, contentType) {
        return URL.createObjectURL(new Blob([bytes], { type: contentType || 'application/octet-stream' }));
    };
    window.astroManager.revokeObjectUrl = function (url) {
        if (url) {
            URL.revokeObjectURL(url);
        }
    };

    // Tries the app's own link scheme; when the page is still showing after the wait (no app
    // took the link) the web address is loaded instead.
    window.astroManagerAttemptOpen = function (appUrl, fallbackUrl, waitMs) {
        let left = false;
        const onHide = () => { left = true; };
        document.addEventListener('visibilitychange', onHide, { once: true });
        window.addEventListener('blur', onHide, { once: true });
        setTimeout(() => {
            document.removeEventListener('visibilitychange', onHide);
            window.removeEventListener('blur', onHide);
            if (!left && !document.hidden && fallbackUrl) {
                window.location.replace(fallbackUrl);
            }
        }, waitMs || 1500);
        window.location.href = appUrl;
    };

    window.astroAppAssets = window.astroAppAssets || {};
    // The cropper stand-in loads its own module, so there is nothing to wait for.
    window.astroAppAssets.ensureCropperReady = function () {
        return Promise.resolve();
    };

    // ---------------------------------------------------------------- theme and colours

    // The html element carries the "dark" class in dark mode (other scripts read it), and a
    // linked theme stylesheet named after a theme is switched to the requested one.
    window.setTheme = function (themeName, isDark) {
        const root = document.documentElement;
        root.classList.toggle('dark', !!isDark);
        root.dataset.theme = themeName || '';
        document.querySelectorAll('link[rel="stylesheet"][data-theme-link]').forEach(link => {
            link.href = link.href.replace(/[^/]+\.css(\?.*)?$/, `${themeName}.css`);
        });
    };

    function parseColor(color) {
        let hex = String(color || '').trim().replace(/^#/, '');
        if (hex.length === 3) {
            hex = hex.split('').map(c => c + c).join('');
        }
        if (/^[0-9a-f]{6}$/i.test(hex)) {
            return [0, 2, 4].map(i => parseInt(hex.substr(i, 2), 16));
        }
        const m = /rgba?\(\s*(\d+)[,\s]+(\d+)[,\s]+(\d+)/i.exec(String(color));
        return m ? [+m[1], +m[2], +m[3]] : [0, 0, 0];
    }

    const toHex = rgb => '#' + rgb.map(v => Math.round(Math.min(255, Math.max(0, v))).toString(16).padStart(2, '0')).join('');
    const mix = (a, b, t) => a.map((v, i) => v + (b[i] - v) * t);
    const luminance = rgb => {
        const [r, g, b] = rgb.map(v => {
            const c = v / 255;
            return c <= 0.03928 ? c / 12.92 : Math.pow((c + 0.055) / 1.055, 2.4);
        });
        return 0.2126 * r + 0.7152 * g + 0.0722 * b;
    };

    // Shades 50..900 of a colour (500 is the colour itself, lighter towards white, darker
    // towards black), each with a "-contrast" text colour (black or white).
    window.generateColorShades = function (color) {
        const base = parseColor(color);
        const steps = { 50: 0.9, 100: 0.8, 200: 0.6, 300: 0.4, 400: 0.2, 500: 0, 600: -0.15, 700: -0.3, 800: -0.45, 900: -0.6 };
        const shades = {};
        for (const [key, t] of Object.entries(steps)) {
            const rgb = t >= 0 ? mix(base, [255, 255, 255], t) : mix(base, [0, 0, 0], -t);
            shades[key] = toHex(rgb);
            shades[`${key}-contrast`] = luminance(rgb) > 0.45 ? '#000000' : '#ffffff';
        }
        return shades;
    };

    // ---------------------------------------------------------------- mosaic panels

    // Panel centres of a panelsX x panelsY mosaic around (centerRa, centerDec) in degrees, the
    // field of view in arcminutes; row by row from the top, each row right to left.
    window.calculateMosaicPanels = function (centerRa, centerDec, fovWidthArcmin, fovHeightArcmin, panelsX, panelsY, overlapPercent, rotationDegrees, useRotator) {
        const rad = Math.PI / 180;
        const decRad = centerDec * rad;
        const rotRad = (rotationDegrees || 0) * rad;
        const factor = (100 - (overlapPercent || 0)) / 100;
        const stepX = fovWidthArcmin / 60 * factor;
        const stepY = fovHeightArcmin / 60 * factor;
        const totalX = (panelsX - 1) * stepX;
        const totalY = (panelsY - 1) * stepY;
        const centerColumn = Math.floor(panelsX / 2);
        const panels = [];
        let index = 0;
        for (let gridY = 0; gridY < panelsY; gridY++) {
            for (let gridX = panelsX - 1; gridX >= 0; gridX--) {
                const ox = (gridX * stepX - totalX / 2) * rad;
                const oy = (totalY / 2 - gridY * stepY) * rad;
                const rx = ox * Math.cos(rotRad) - oy * Math.sin(rotRad);
                const ry = ox * Math.sin(rotRad) + oy * Math.cos(rotRad);
                const distance = Math.sqrt(rx * rx + ry * ry);
                let ra = centerRa;
                let dec = centerDec;
                let rotation = rotationDegrees || 0;
                if (distance > (useRotator ? 0 : 1e-10)) {
                    const bearing = Math.atan2(rx, ry);
                    const decLocal = Math.asin(Math.sin(decRad) * Math.cos(distance) + Math.cos(decRad) * Math.sin(distance) * Math.cos(bearing));
                    const dRa = Math.atan2(Math.sin(bearing) * Math.sin(distance) * Math.cos(decRad), Math.cos(distance) - Math.sin(decRad) * Math.sin(decLocal));
                    ra = centerRa + dRa / rad;
                    dec = decLocal / rad;
                    if (!useRotator && gridX !== centerColumn) {
                        rotation += dRa * Math.sin(decRad) / rad;
                    }
                }
                if (ra < 0) ra += 360;
                if (ra >= 360) ra -= 360;
                dec = Math.max(-90, Math.min(90, dec));
                panels.push({ index, ra, dec, rotation, gridX, gridY });
                index++;
            }
        }
        return panels;
    };

    // ---------------------------------------------------------------- sky atlas overlays

    // A sky atlas viewer is an Aladin instance kept on its container element (aladinInstance).
    function findAladin(divId) {
        const el = divId ? byId(divId) : null;
        if (el && el.aladinInstance) {
            return el.aladinInstance;
        }
        if (window.aladin && typeof window.aladin.getRaDec === 'function') {
            return window.aladin;
        }
        const any = Array.from(document.querySelectorAll('[data-aladin-view]')).find(e => e.aladinInstance);
        return any ? any.aladinInstance : null;
    }

    // [ra, dec] in degrees of the view centre, or null without a viewer.
    window.getAladinPosition = function (divId) {
        const aladin = findAladin(divId);
        if (!aladin) {
            return null;
        }
        const pos = aladin.getRaDec();
        return pos ? [pos[0], pos[1]] : null;
    };

    const astroBinOverlays = new Map(); // id -> { layer, opacity, visible }

    // Places the plate-solved image on the sky: tangent projection centred on (ra, dec) with
    // the pixel scale (arcsec/px) and rotation the payload carries.
    window.addAstroBinImageOverlay = function (data) {
        const aladin = findAladin();
        if (!aladin || !window.A || typeof window.A.image !== 'function') {
            throw new Error('No sky atlas viewer is open');
        }
        window.removeAstroBinImageOverlay(data.id);
        const width = data.widthPixels;
        const height = data.heightPixels;
        const scaleDeg = data.widthDeg / width;
        const wcs = {
            NAXIS: 2,
            NAXIS1: width,
            NAXIS2: height,
            CTYPE1: 'RA---TAN',
            CTYPE2: 'DEC--TAN',
            CRPIX1: width / 2 + 0.5,
            CRPIX2: height / 2 + 0.5,
            CRVAL1: data.ra,
            CRVAL2: data.dec,
            CDELT1: -scaleDeg,
            CDELT2: scaleDeg,
            CROTA2: data.rotationAngle || 0
        };
        const layer = window.A.image(data.imageSource, { name: data.name || data.id, imgFormat: data.imageFormat || 'png', wcs });
        aladin.setOverlayImageLayer(layer, data.id);
        if (typeof layer.setOpacity === 'function' && data.opacity != null) {
            layer.setOpacity(data.opacity);
        }
        astroBinOverlays.set(data.id, { layer, aladin, opacity: data.opacity != null ? data.opacity : 1, visible: true });
        if (data.recenterOnShow && typeof aladin.gotoRaDec === 'function') {
            aladin.gotoRaDec(data.ra, data.dec);
            if (!data.disableAutoFocus && typeof aladin.setFoV === 'function') {
                aladin.setFoV(Math.max(data.widthDeg, data.heightDeg) * 1.5);
            }
        }
    };

    window.removeAstroBinImageOverlay = function (id) {
        const entry = astroBinOverlays.get(id);
        if (!entry) {
            return;
        }
        astroBinOverlays.delete(id);
        if (typeof entry.aladin.removeImageLayer === 'function') {
            entry.aladin.removeImageLayer(id);
        }
    };

    // Shows or hides an overlay already added; returns whether it is now visible.
    window.toggleAstroBinImageOverlay = function (id) {
        const entry = astroBinOverlays.get(id);
        if (!entry) {
            return false;
        }
        entry.visible = !entry.visible;
        if (typeof entry.layer.setOpacity === 'function') {
            entry.layer.setOpacity(entry.visible ? entry.opacity : 0);
        }
        return entry.visible;
    };

    // ---------------------------------------------------------------- tutorials

    function tutorialBox(className, title, content, buttons) {
        const box = document.createElement('div');
        box.className = `tutorial-box ${className}`;
        box.setAttribute('role', 'dialog');
        box.style.cssText = 'position:fixed;z-index:2147483600;max-width:22rem;padding:1rem;border-radius:.75rem;'
            + 'background:#0f172a;color:#e2e8f0;border:1px solid rgba(148,163,184,.35);box-shadow:0 10px 30px rgba(0,0,0,.45);font-size:.875rem;';
        const h = document.createElement('div');
        h.style.cssText = 'font-weight:600;margin-bottom:.35rem;';
        h.textContent = title || '';
        const p = document.createElement('div');
        p.textContent = content || '';
        const bar = document.createElement('div');
        bar.style.cssText = 'display:flex;gap:.5rem;justify-content:flex-end;margin-top:.75rem;';
        for (const [label, action] of buttons) {
            const b = document.createElement('button');
            b.type = 'button';
            b.textContent = label;
            b.style.cssText = 'padding:.3rem .75rem;border-radius:.5rem;border:1px solid rgba(148,163,184,.4);background:#1e293b;color:inherit;cursor:pointer;';
            b.addEventListener('click', () => action(box));
            bar.appendChild(b);
        }
        box.append(h, p, bar);
        document.body.appendChild(box);
        return box;
    }

    function placeNear(box, selector) {
        const target = selector ? document.querySelector(selector) : null;
        if (!target) {
            box.style.left = '50%';
            box.style.top = '50%';
            box.style.transform = 'translate(-50%, -50%)';
            return;
        }
        target.scrollIntoView({ block: 'center' });
        const r = target.getBoundingClientRect();
        const b = box.getBoundingClientRect();
        box.style.left = `${Math.max(8, Math.min(r.left, window.innerWidth - b.width - 8))}px`;
        box.style.top = `${r.bottom + 8 + b.height < window.innerHeight ? r.bottom + 8 : Math.max(8, r.top - b.height - 8)}px`;
    }

    const close = box => box.remove();

    window.tutorialSystem = {
        // One box per step, next to the step's element (centred when it has none).
        startGuidedTour(tutorial) {
            const steps = (tutorial && tutorial.steps) || [];
            const show = i => {
                if (i >= steps.length) {
                    return;
                }
                const step = steps[i];
                const last = i === steps.length - 1;
                const box = tutorialBox('tutorial-step', step.title, step.content, [
                    ['Skip', close],
                    [last ? 'Done' : 'Next', b => { b.remove(); show(i + 1); }]
                ]);
                placeNear(box, step.element);
            };
            show(0);
        },
        showModal(tutorial) {
            const steps = (tutorial && tutorial.steps) || [];
            const text = [tutorial && tutorial.description].concat(steps.map(s => `${s.title}: ${s.content}`)).filter(Boolean).join('\n\n');
            const box = tutorialBox('tutorial-modal', tutorial && tutorial.name, text, [['Close', close]]);
            box.style.whiteSpace = 'pre-line';
            placeNear(box, null);
        },
        showHint(hintId, selector, title, content) {
            const box = tutorialBox('tutorial-hint', title, content, [['Got it', close]]);
            box.dataset.hintId = hintId;
            placeNear(box, selector);
        },
        showCallout(calloutId, title, content, badgeText) {
            const box = tutorialBox('tutorial-callout', badgeText ? `${title} · ${badgeText}` : title, content, [['Dismiss', close]]);
            box.dataset.calloutId = calloutId;
            box.style.right = '1rem';
            box.style.bottom = '1rem';
        }
    };

    // ---------------------------------------------------------------- generic data store

    const ASYNC_DB = 'app-data-store';
    let asyncDbPromise = null;

    function report(ref, message, percentage) {
        if (ref) {
            ref.invokeMethodAsync('ReportProgress', message, Math.round(percentage)).catch(() => { });
        }
    }

    function openAsyncDb() {
        if (!asyncDbPromise) {
            asyncDbPromise = new Promise((resolve, reject) => {
                const request = indexedDB.open(ASYNC_DB, 1);
                request.onupgradeneeded = () => request.result.createObjectStore('items', { autoIncrement: true });
                request.onsuccess = () => resolve(request.result);
                request.onerror = () => { asyncDbPromise = null; reject(request.error); };
            });
        }
        return asyncDbPromise;
    }

    window.asyncIndexedDb = {
        // Storage is available to the app when the browser offers IndexedDB.
        hasUserConsent() {
            return typeof indexedDB !== 'undefined';
        },
        async initializeAsync(progressRef) {
            if (!this.hasUserConsent()) {
                report(progressRef, 'Storage is not available', 0);
                return false;
            }
            report(progressRef, 'Opening database', 10);
            await openAsyncDb();
            report(progressRef, 'Database ready', 100);
            return true;
        },
        // Stores the items of the JSON array in chunks, reporting progress after each.
        async storeDataAsync(json, progressRef) {
            const items = JSON.parse(json || '[]');
            const db = await openAsyncDb();
            const chunk = 500;
            for (let i = 0; i < items.length || i === 0; i += chunk) {
                await new Promise((resolve, reject) => {
                    const tx = db.transaction('items', 'readwrite');
                    const store = tx.objectStore('items');
                    items.slice(i, i + chunk).forEach(item => store.put(item));
                    tx.oncomplete = resolve;
                    tx.onerror = () => reject(tx.error);
                });
                const done = Math.min(items.length, i + chunk);
                report(progressRef, `Stored ${done} of ${items.length}`, items.length ? done * 100 / items.length : 100);
                if (!items.length) {
                    break;
                }
            }
            return true;
        }
    };
})();
