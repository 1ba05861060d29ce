// Imaging-possibility bar charts drawn on a canvas: hours per month over the year, hours per
// day over a month. Loaded as a plain script: _content/Blazor.UI.RCL/js/imaging-possibilities-chart.js
(function () {
    'use strict';

    const charts = new Map(); // canvasId -> chart
    const COLORS = ['#f472b6', '#a3e635', '#fb923c', '#c084fc', '#facc15', '#2dd4bf', '#f87171'];

    // The canvas fills its parent's content box (so redrawing never changes the parent's size).
    function prepare(canvas) {
        const parent = canvas.parentElement;
        const cs = parent ? getComputedStyle(parent) : null;
        const w = parent ? parent.clientWidth - parseFloat(cs.paddingLeft) - parseFloat(cs.paddingRight) : 600;
        const h = parent ? parent.clientHeight - parseFloat(cs.paddingTop) - parseFloat(cs.paddingBottom) : 0;
        const width = Math.max(50, w || 600);
        const height = Math.max(50, h || 260);
        const dpr = window.devicePixelRatio || 1;
        canvas.style.width = `${width}px`;
        canvas.style.height = `${height}px`;
        canvas.width = Math.round(width * dpr);
        canvas.height = Math.round(height * dpr);
        const ctx = canvas.getContext('2d');
        ctx.setTransform(dpr, 0, 0, dpr, 0, 0);
        ctx.clearRect(0, 0, width, height);
        return { ctx, w: width, h: height };
    }

    // Bars of the total hours; a line per filter (hours) and, for months, the moon's
    // illumination (0..100 %, right axis). Clicking a bar reports its index.
    function draw(chart) {
        const { canvas, data, hover } = chart;
        const { ctx, w, h } = prepare(canvas);
        const labels = data.labels || [];
        const totals = data.totalHours || [];
        const filterHours = data.filterHours || {};
        const filters = data.filters || Object.keys(filterHours);
        const hasMoon = Array.isArray(data.moonIllumination);
        const pad = { l: 34, r: hasMoon ? 34 : 10, t: 20, b: 26 };
        const n = labels.length;
        if (!n) return;
        const all = totals.concat(...filters.map(f => filterHours[f] || []));
        const max = Math.max(1, ...all.filter(v => typeof v === 'number'));
        const slot = (w - pad.l - pad.r) / n;
        const plotH = h - pad.t - pad.b;
        const y = v => pad.t + (1 - v / max) * plotH;
        const cx = i => pad.l + slot * (i + 0.5);
        chart.slot = { left: pad.l, width: slot, n };

        ctx.font = '11px sans-serif';
        ctx.strokeStyle = 'rgba(148,163,184,.25)';
        ctx.fillStyle = '#94a3b8';
        for (let k = 0; k <= 4; k++) {
            const v = max * k / 4;
            ctx.beginPath();
            ctx.moveTo(pad.l, y(v));
            ctx.lineTo(w - pad.r, y(v));
            ctx.stroke();
            ctx.fillText(`${v.toFixed(v < 10 ? 1 : 0)}h`, 2, y(v) + 4);
        }
        const every = Math.max(1, Math.ceil(n / Math.max(1, Math.floor((w - pad.l - pad.r) / 42))));
        labels.forEach((label, i) => {
            if (i % every === 0) ctx.fillText(String(label), cx(i) - ctx.measureText(String(label)).width / 2, h - 8);
        });

        totals.forEach((v, i) => {
            ctx.fillStyle = i === hover ? '#7dd3fc' : '#0ea5e9';
            ctx.fillRect(cx(i) - slot * 0.35, y(v || 0), slot * 0.7, pad.t + plotH - y(v || 0));
        });
        const line = (values, yOf, color, dashed) => {
            ctx.save();
            ctx.strokeStyle = color;
            ctx.lineWidth = 1.5;
            if (dashed) ctx.setLineDash([4, 3]);
            ctx.beginPath();
            values.forEach((v, i) => (i === 0 ? ctx.moveTo(cx(i), yOf(v || 0)) : ctx.lineTo(cx(i), yOf(v || 0))));
            ctx.stroke();
            ctx.restore();
        };
        filters.forEach((f, k) => line(filterHours[f] || [], y, COLORS[k % COLORS.length]));
        if (hasMoon) {
            line(data.moonIllumination, v => pad.t + (1 - v / 100) * plotH, '#e2e8f0', true);
            ctx.fillStyle = '#e2e8f0';
            ctx.fillText('100%', w - pad.r + 3, pad.t + 4);
        }

        // legend
        let lx = pad.l;
        [[data.totalSeriesName || 'Total', '#0ea5e9']].concat(filters.map((f, k) => [f, COLORS[k % COLORS.length]])).forEach(([name, color]) => {
            ctx.fillStyle = color;
            ctx.fillRect(lx, 6, 8, 8);
            ctx.fillStyle = '#cbd5e1';
            ctx.fillText(name, lx + 11, 14);
            lx += ctx.measureText(name).width + 24;
        });

        if (hover != null && hover < n) {
            const lines = [String(labels[hover]), `${data.totalSeriesName || 'Total'}: ${totals[hover]}h`];
            filters.forEach(f => lines.push(`${f}: ${(filterHours[f] || [])[hover] || 0}h`));
            if (hasMoon) lines.push(`Moon: ${data.moonIllumination[hover]}%`);
            if (data.moonDistance) lines.push(`Moon distance: ${data.moonDistance[hover]}°`);
            if (data.imagingWindow && data.imagingWindow[hover]) lines.push(String(data.imagingWindow[hover]));
            const bw = Math.max(...lines.map(l => ctx.measureText(l).width)) + 12;
            const bx = Math.min(cx(hover) + 8, w - bw - 2);
            ctx.fillStyle = 'rgba(15,23,42,.92)';
            ctx.fillRect(bx, pad.t, bw, lines.length * 14 + 8);
            ctx.fillStyle = '#e2e8f0';
            lines.forEach((l, k) => ctx.fillText(l, bx + 6, pad.t + 16 + k * 14));
        }
    }

    function indexAt(chart, clientX) {
        if (!chart.slot) return null;
        const i = Math.floor((clientX - chart.canvas.getBoundingClientRect().left - chart.slot.left) / chart.slot.width);
        return i >= 0 && i < chart.slot.n ? i : null;
    }

    function create(canvasId, payloadJson, dotNetRef, clickMethod) {
        const canvas = document.getElementById(canvasId);
        if (!canvas) {
            return;
        }
        destroy(canvasId);
        const chart = { canvas, data: JSON.parse(payloadJson || '{}'), hover: null };
        const onMove = e => {
            const i = indexAt(chart, e.clientX);
            if (i !== chart.hover) { chart.hover = i; draw(chart); }
        };
        const onLeave = () => { chart.hover = null; draw(chart); };
        const onClick = e => {
            const i = indexAt(chart, e.clientX);
            if (i != null && dotNetRef) dotNetRef.invokeMethodAsync(clickMethod, i).catch(() => { });
        };
        canvas.addEventListener('mousemove', onMove);
        canvas.addEventListener('mouseleave', onLeave);
        canvas.addEventListener('click', onClick);
        chart.remove = () => {
            canvas.removeEventListener('mousemove', onMove);
            canvas.removeEventListener('mouseleave', onLeave);
            canvas.removeEventListener('click', onClick);
        };
        draw(chart);
        chart.observer = new ResizeObserver(() => draw(chart));
        chart.observer.observe(canvas.parentElement || canvas);
        charts.set(canvasId, chart);
    }

    function destroy(canvasId) {
        const chart = charts.get(canvasId);
        if (!chart) {
            return;
        }
        chart.observer.disconnect();
        chart.remove();
        const ctx = chart.canvas.getContext('2d');
        ctx.setTransform(1, 0, 0, 1, 0, 0);
        ctx.clearRect(0, 0, chart.canvas.width, chart.canvas.height);
        charts.delete(canvasId);
    }

    window.createImagingPossibilitiesYearChart = (canvasId, payloadJson, dotNetRef) => create(canvasId, payloadJson, dotNetRef, 'OnImagingYearChartPointClicked');
    window.createImagingPossibilitiesMonthChart = (canvasId, payloadJson, dotNetRef) => create(canvasId, payloadJson, dotNetRef, 'OnImagingMonthChartPointClicked');
    window.destroyImagingPossibilitiesYearChart = destroy;
    window.destroyImagingPossibilitiesMonthChart = destroy;
})();
