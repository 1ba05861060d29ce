// HFR / star-count chart of recent captures drawn on a canvas: createHfrStarsChart / destroyHfrStarsChart.
// Loaded as a plain script: _content/Blazor.UI.RCL/js/hfr-chart.js
(function () {
    'use strict';

    const charts = new Map(); // canvasId -> { canvas, observer, remove }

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

    const range = (values, min, max) => {
        const v = values.filter(n => typeof n === 'number' && isFinite(n));
        let lo = min != null ? min : Math.min(...v);
        let hi = max != null ? max : Math.max(...v);
        if (!v.length && (min == null || max == null)) return [0, 1];
        if (hi <= lo) { hi = lo + 1; lo = Math.max(0, lo - 1); }
        return [lo, hi];
    };

    function draw(chart, hoverIndex) {
        const { canvas, data } = chart;
        const { ctx, w, h } = prepare(canvas);
        const points = data.labels || [];
        const pad = { l: 40, r: data.showSecondaryMetric ? 44 : 12, t: 18, b: 24 };
        const n = points.length;
        chart.x = i => pad.l + (n <= 1 ? 0.5 : i / (n - 1)) * (w - pad.l - pad.r);
        chart.hit = { top: pad.t, bottom: h - pad.b };
        const x = chart.x;
        const plotH = h - pad.t - pad.b;
        const [hLo, hHi] = range(points.map(p => p.hfr), data.hfrAxisMin, data.hfrAxisMax);
        const yH = v => pad.t + (1 - (v - hLo) / (hHi - hLo)) * plotH;

        ctx.font = '11px sans-serif';
        ctx.strokeStyle = 'rgba(148,163,184,.25)';
        ctx.fillStyle = '#94a3b8';
        for (let k = 0; k <= 4; k++) {
            const v = hLo + (hHi - hLo) * k / 4;
            ctx.beginPath();
            ctx.moveTo(pad.l, yH(v));
            ctx.lineTo(w - pad.r, yH(v));
            ctx.stroke();
            ctx.fillText(v.toFixed(2), 2, yH(v) + 4);
        }
        ctx.fillText(data.primaryMetricLabel || 'HFR', pad.l, 12);

        // a new night starts: vertical break line
        ctx.strokeStyle = 'rgba(250,204,21,.5)';
        points.forEach((p, i) => {
            if (p.isNewSession && i > 0) {
                ctx.beginPath();
                ctx.moveTo(x(i), pad.t);
                ctx.lineTo(x(i), h - pad.b);
                ctx.stroke();
            }
        });
        const step = Math.max(1, Math.ceil(n / Math.max(1, Math.floor((w - pad.l - pad.r) / 60))));
        ctx.fillStyle = '#94a3b8';
        for (let i = 0; i < n; i += step) {
            ctx.fillText(points[i].timeStr || '', x(i) - 14, h - 8);
        }

        const series = (values, yOf, color, dashed) => {
            ctx.save();
            ctx.strokeStyle = color;
            ctx.lineWidth = 1.5;
            if (dashed) ctx.setLineDash([4, 3]);
            ctx.beginPath();
            let started = false;
            values.forEach((v, i) => {
                if (typeof v !== 'number' || !isFinite(v)) { started = false; return; }
                if (!started) { ctx.moveTo(x(i), yOf(v)); started = true; } else ctx.lineTo(x(i), yOf(v));
            });
            ctx.stroke();
            ctx.restore();
        };
        const scaled = (values, lo, hi) => v => pad.t + (1 - (v - lo) / (hi - lo)) * plotH;

        if (data.showSecondaryMetric) {
            const stars = points.map(p => p.stars);
            const [sLo, sHi] = range(stars);
            series(stars, scaled(stars, sLo, sHi), '#a3e635');
            ctx.fillStyle = '#a3e635';
            ctx.fillText(String(Math.round(sHi)), w - pad.r + 4, pad.t + 4);
            ctx.fillText(String(Math.round(sLo)), w - pad.r + 4, h - pad.b);
            ctx.fillText(data.secondaryMetricLabel || 'Stars', w - pad.r - 40, 12);
        }
        for (const [key, enabled, color] of [['meta1', data.meta1Enabled, '#f472b6'], ['meta2', data.meta2Enabled, '#fb923c']]) {
            if (!enabled) continue;
            const values = points.map(p => (typeof p[key] === 'number' ? p[key] : parseFloat(p[key])));
            const [lo, hi] = range(values);
            series(values, scaled(values, lo, hi), color, true);
        }
        series(points.map(p => p.hfr), yH, '#38bdf8');
        ctx.fillStyle = '#38bdf8';
        points.forEach((p, i) => {
            ctx.beginPath();
            ctx.arc(x(i), yH(p.hfr), i === hoverIndex ? 4 : 2, 0, Math.PI * 2);
            ctx.fill();
        });

        if (hoverIndex != null && points[hoverIndex]) {
            const p = points[hoverIndex];
            const lines = [p.tooltip || p.timeFull || '', `${data.primaryMetricLabel || 'HFR'}: ${Number(p.hfr).toFixed(2)}`];
            if (p.stars != null) lines.push(`${data.secondaryMetricLabel || 'Stars'}: ${p.stars}`);
            if (data.meta1Enabled && p.meta1 != null) lines.push(`${data.meta1Name}: ${p.meta1}`);
            if (data.meta2Enabled && p.meta2 != null) lines.push(`${data.meta2Name}: ${p.meta2}`);
            const bw = Math.max(...lines.map(l => ctx.measureText(l).width)) + 12;
            const bx = Math.min(x(hoverIndex) + 8, w - bw - 2);
            ctx.fillStyle = 'rgba(15,23,42,.92)';
            ctx.fillRect(bx, pad.t, bw, lines.length * 14 + 8);
            ctx.fillStyle = '#e2e8f0';
            lines.forEach((l, k) => ctx.fillText(l, bx + 6, pad.t + 16 + k * 14));
        }
    }

    function nearestIndex(chart, clientX) {
        const n = (chart.data.labels || []).length;
        if (!n || !chart.x) return null;
        const left = chart.canvas.getBoundingClientRect().left;
        let best = 0;
        for (let i = 1; i < n; i++) {
            if (Math.abs(chart.x(i) - (clientX - left)) < Math.abs(chart.x(best) - (clientX - left))) best = i;
        }
        return best;
    }

    // Hover and click report the point's originalIndex (OnChartHover / OnChartClick, OnChartLeave
    // when the pointer leaves); with hover sync the list item "<container>_img_<index>" is
    // scrolled into view in its container.
    window.createHfrStarsChart = function (canvasId, chartDataJson, dotNetRef, scrollContainerId, enableHoverListSync) {
        const canvas = document.getElementById(canvasId);
        if (!canvas) {
            return;
        }
        window.destroyHfrStarsChart(canvasId);
        const data = typeof chartDataJson === 'string' ? JSON.parse(chartDataJson || '{}') : (chartDataJson || {});
        const chart = { canvas, data, hover: null };
        const call = (name, ...args) => dotNetRef && dotNetRef.invokeMethodAsync(name, ...args).catch(() => { });
        const onMove = e => {
            const i = nearestIndex(chart, e.clientX);
            if (i === chart.hover || i == null) return;
            chart.hover = i;
            draw(chart, i);
            const originalIndex = data.labels[i].originalIndex;
            call('OnChartHover', originalIndex);
            if (enableHoverListSync && scrollContainerId) {
                const container = document.getElementById(scrollContainerId);
                const item = document.getElementById(`${scrollContainerId}_img_${originalIndex}`);
                if (container && item) {
                    container.scrollTop += item.getBoundingClientRect().top - container.getBoundingClientRect().top
                        - (container.clientHeight - item.offsetHeight) / 2;
                }
            }
        };
        const onLeave = () => {
            chart.hover = null;
            draw(chart, null);
            call('OnChartLeave');
        };
        const onClick = e => {
            const i = nearestIndex(chart, e.clientX);
            if (i != null) call('OnChartClick', data.labels[i].originalIndex);
        };
        canvas.addEventListener('mousemove', onMove);
        canvas.addEventListener('mouseleave', onLeave);
        canvas.addEventListener('click', onClick);
        chart.remove = () => {
            canvas.removeEventListener('mousemove', onMove);
            canvas.removeEventListener('mouseleave', onLeave);
            canvas.removeEventListener('click', onClick);
        };
        draw(chart, null);
        chart.observer = new ResizeObserver(() => draw(chart, chart.hover));
        chart.observer.observe(canvas.parentElement || canvas);
        charts.set(canvasId, chart);
    };

    window.destroyHfrStarsChart = function (canvasId) {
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
    };
})();
