// Altitude-over-time chart drawn on a canvas: createLightweightAltitudeChart / destroyLightweightChart.
// Loaded as a plain script: _content/Blazor.UI.RCL/js/lightweight-chart.js
(function () {
    'use strict';

    const charts = new Map(); // canvasId -> { canvas, observer }

    // Times come as observatory wall clock ("o" format); they are placed and labelled as read.
    function wallClock(iso) {
        const m = /^(\d{4})-(\d\d)-(\d\d)T(\d\d):(\d\d)(?::(\d\d))?/.exec(iso || '');
        return m ? Date.UTC(+m[1], +m[2] - 1, +m[3], +m[4], +m[5], +(m[6] || 0)) : NaN;
    }

    const hhmm = t => {
        const d = new Date(t);
        return `${String(d.getUTCHours()).padStart(2, '0')}:${String(d.getUTCMinutes()).padStart(2, '0')}`;
    };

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

    function draw(canvas, data) {
        const { ctx, w, h } = prepare(canvas);
        const pad = { l: 36, r: 10, t: data.title ? 22 : 10, b: 24 };
        const points = data.dataPoints || [];
        const t0 = wallClock(data.chartRangeStart) || wallClock(points[0] && points[0].time);
        const t1 = wallClock(data.chartRangeEnd) || wallClock(points.length && points[points.length - 1].time);
        if (!(t1 > t0)) {
            return;
        }
        const x = t => pad.l + (t - t0) / (t1 - t0) * (w - pad.l - pad.r);
        const y = alt => pad.t + (1 - Math.max(0, Math.min(90, alt)) / 90) * (h - pad.t - pad.b);

        ctx.font = '11px sans-serif';
        for (const band of data.twilightStriplines || []) {
            ctx.fillStyle = band.color || 'rgba(30,41,59,.6)';
            ctx.fillRect(x(wallClock(band.start)), pad.t, x(wallClock(band.end)) - x(wallClock(band.start)), h - pad.t - pad.b);
        }
        for (const band of data.filterBlockingStriplines || []) {
            ctx.fillStyle = band.color || 'rgba(239,68,68,.15)';
            ctx.fillRect(x(wallClock(band.start)), pad.t, x(wallClock(band.end)) - x(wallClock(band.start)), h - pad.t - pad.b);
        }

        // grid and axes
        ctx.strokeStyle = 'rgba(148,163,184,.25)';
        ctx.fillStyle = '#94a3b8';
        ctx.lineWidth = 1;
        for (let a = 0; a <= 90; a += 30) {
            ctx.beginPath();
            ctx.moveTo(pad.l, y(a));
            ctx.lineTo(w - pad.r, y(a));
            ctx.stroke();
            ctx.fillText(`${a}°`, 4, y(a) + 4);
        }
        const hour = 3600000;
        const every = (t1 - t0) / hour > 12 ? 2 : 1;
        for (let t = Math.ceil(t0 / hour) * hour; t <= t1; t += hour) {
            if (new Date(t).getUTCHours() % every === 0) {
                ctx.fillText(hhmm(t), x(t) - 14, h - 8);
            }
        }
        if (data.title) {
            ctx.fillStyle = '#e2e8f0';
            ctx.fillText(data.title, pad.l, 14);
        }

        const line = (series, color, dashed, valueOf) => {
            ctx.save();
            ctx.strokeStyle = color;
            ctx.lineWidth = 1.5;
            if (dashed) ctx.setLineDash([4, 3]);
            ctx.beginPath();
            series.forEach((p, i) => {
                const px = x(wallClock(p.time));
                const py = y(valueOf(p));
                if (i === 0) ctx.moveTo(px, py); else ctx.lineTo(px, py);
            });
            ctx.stroke();
            ctx.restore();
        };

        line(data.horizonData || [], '#f59e0b', true, p => p.altitude);
        if (data.showMoon) {
            line(data.moonData || [], '#cbd5e1', true, p => p.altitudeRaw);
        }
        // the object's curve, each segment in its point's colour
        ctx.lineWidth = 2.5;
        for (let i = 1; i < points.length; i++) {
            ctx.strokeStyle = points[i].color || '#38bdf8';
            ctx.beginPath();
            ctx.moveTo(x(wallClock(points[i - 1].time)), y(points[i - 1].altitudeRaw));
            ctx.lineTo(x(wallClock(points[i].time)), y(points[i].altitudeRaw));
            ctx.stroke();
        }

        const marker = (iso, label, color) => {
            const t = wallClock(iso);
            if (!(t >= t0 && t <= t1)) return;
            ctx.save();
            ctx.strokeStyle = color;
            ctx.fillStyle = color;
            ctx.setLineDash([2, 2]);
            ctx.beginPath();
            ctx.moveTo(x(t), pad.t);
            ctx.lineTo(x(t), h - pad.b);
            ctx.stroke();
            if (label) ctx.fillText(label, x(t) + 3, pad.t + 10);
            ctx.restore();
        };
        marker(data.referenceTime, data.referenceTimeLabel, '#64748b');
        marker(data.sessionStartTime, data.sessionMarkerLabel, '#22c55e');
        marker(data.sessionEndTime, data.sessionMarkerLabel, '#22c55e');
        marker(data.setTime, data.setTimeLabel, '#a855f7');
        marker(data.currentTime, data.currentTimeLabel, '#ef4444');
    }

    window.createLightweightAltitudeChart = function (canvasId, chartDataJson) {
        const canvas = document.getElementById(canvasId);
        if (!canvas) {
            return;
        }
        window.destroyLightweightChart(canvasId);
        const data = typeof chartDataJson === 'string' ? JSON.parse(chartDataJson) : chartDataJson;
        draw(canvas, data);
        const observer = new ResizeObserver(() => draw(canvas, data));
        observer.observe(canvas.parentElement || canvas);
        charts.set(canvasId, { canvas, observer });
    };

    window.destroyLightweightChart = function (canvasId) {
        const chart = charts.get(canvasId);
        if (!chart) {
            return;
        }
        chart.observer.disconnect();
        const ctx = chart.canvas.getContext('2d');
        ctx.setTransform(1, 0, 0, 1, 0, 0);
        ctx.clearRect(0, 0, chart.canvas.width, chart.canvas.height);
        charts.delete(canvasId);
    };
})();
