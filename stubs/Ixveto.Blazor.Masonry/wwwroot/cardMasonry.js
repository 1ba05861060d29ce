// Stand-in for the Ixveto.Blazor.Masonry package, which no registry serves: only the functions this program calls.
// Loaded as a plain script (_content/Ixveto.Blazor.Masonry/cardMasonry.js); defines window.cardMasonry.
(function () {
    if (window.cardMasonry) {
        return;
    }

    const layouts = new Map();   // containerId -> { columns, gap, frame, resizeObserver, mutationObserver, ... }
    const watchers = new Map();  // containerId -> window resize listener
    const resizers = new Map();  // handleId -> { handle, listener }
    const DRAG_THRESHOLD_PX = 4;

    const clamp = (value, min, max) => Math.min(Math.max(value, min), max);

    function itemsOf(container) {
        return Array.from(container.children).filter(el => el.classList.contains('masonry-item'));
    }

    function clearPosition(el) {
        el.style.position = '';
        el.style.left = '';
        el.style.top = '';
        el.style.width = '';
    }

    function isSingleColumn(container, state) {
        return state.columns <= 1 || container.classList.contains('single-column-container');
    }

    function metrics(container, state) {
        const width = container.clientWidth;
        const columnWidth = (width - state.gap * (state.columns - 1)) / state.columns;
        return { columnWidth, step: columnWidth + state.gap };
    }

    // Places every card at the column it names (data-column, 0-based) over data-span columns,
    // just below the lowest card already placed in those columns, in DOM order.
    function arrange(containerId) {
        const state = layouts.get(containerId);
        const container = document.getElementById(containerId);
        if (!state || !container) {
            return;
        }

        const items = itemsOf(container);
        if (isSingleColumn(container, state)) {
            items.forEach(clearPosition);
            container.style.height = '';
            return;
        }

        const columns = state.columns;
        const gap = state.gap;
        const { columnWidth, step } = metrics(container, state);
        const heights = new Array(columns).fill(0);

        for (const el of items) {
            const span = clamp(parseInt(el.dataset.span, 10) || 1, 1, columns);
            const column = clamp(parseInt(el.dataset.column, 10) || 0, 0, columns - span);
            let top = 0;
            for (let i = column; i < column + span; i++) {
                top = Math.max(top, heights[i]);
            }

            el.style.position = 'absolute';
            el.style.left = `${column * step}px`;
            el.style.top = `${top}px`;
            el.style.width = `${span * columnWidth + (span - 1) * gap}px`;

            const bottom = top + el.offsetHeight + gap;
            for (let i = column; i < column + span; i++) {
                heights[i] = bottom;
            }
        }

        const tallest = Math.max(0, ...heights);
        container.style.height = `${Math.max(0, tallest - gap)}px`;
    }

    function schedule(containerId) {
        const state = layouts.get(containerId);
        if (!state || state.frame) {
            return;
        }
        state.frame = requestAnimationFrame(() => {
            state.frame = 0;
            arrange(containerId);
        });
    }

    function observeItems(container, state) {
        state.resizeObserver.disconnect();
        state.resizeObserver.observe(container);
        itemsOf(container).forEach(el => state.resizeObserver.observe(el));
    }

    function init(containerId, columns, gap) {
        const container = document.getElementById(containerId);
        if (!container) {
            return false;
        }

        let state = layouts.get(containerId);
        if (state && state.container !== container) {
            dispose(containerId);
            state = undefined;
        }

        if (!state) {
            state = { container, frame: 0, dragRef: null };
            state.resizeObserver = new ResizeObserver(() => schedule(containerId));
            state.mutationObserver = new MutationObserver(() => {
                observeItems(container, state);
                schedule(containerId);
            });
            state.mutationObserver.observe(container, { childList: true, subtree: false, attributes: true, attributeFilter: ['class'] });
            state.onFocusIn = e => {
                const item = e.target.closest && e.target.closest('.masonry-item');
                if (item && item.parentElement === container) {
                    item.classList.add('masonry-item-focused');
                }
            };
            state.onFocusOut = e => {
                const item = e.target.closest && e.target.closest('.masonry-item');
                if (item && item.parentElement === container && !item.contains(e.relatedTarget)) {
                    item.classList.remove('masonry-item-focused');
                }
            };
            container.addEventListener('focusin', state.onFocusIn);
            container.addEventListener('focusout', state.onFocusOut);
            layouts.set(containerId, state);
        }

        state.columns = Math.max(1, columns | 0);
        state.gap = Math.max(0, gap || 0);
        observeItems(container, state);
        arrange(containerId);
        return true;
    }

    function refresh(containerId) {
        const state = layouts.get(containerId);
        const container = document.getElementById(containerId);
        if (!state || !container) {
            return;
        }
        if (state.container !== container) {
            const { columns, gap, dragRef } = state;
            dispose(containerId);
            init(containerId, columns, gap);
            if (dragRef) {
                initDragDrop(containerId, dragRef);
            }
            return;
        }
        observeItems(container, state);
        arrange(containerId);
    }

    function dispose(containerId) {
        const state = layouts.get(containerId);
        if (!state) {
            return;
        }
        layouts.delete(containerId);
        if (state.frame) {
            cancelAnimationFrame(state.frame);
        }
        state.resizeObserver.disconnect();
        state.mutationObserver.disconnect();
        const container = state.container;
        container.removeEventListener('focusin', state.onFocusIn);
        container.removeEventListener('focusout', state.onFocusOut);
        if (state.onPointerDown) {
            container.removeEventListener('pointerdown', state.onPointerDown);
        }
        itemsOf(container).forEach(clearPosition);
        container.style.height = '';
    }

    function invoke(ref, method, ...args) {
        if (!ref) {
            return;
        }
        ref.invokeMethodAsync(method, ...args).catch(err => console.warn(`cardMasonry: ${method} failed`, err));
    }

    // Drag by a card's .drag-handle. Dropping on another card calls OnCardReordered(source,
    // target, insertBefore); dropping on empty space calls OnCardMovedToColumn(card, column
    // (1-based), position in that column, null).
    function initDragDrop(containerId, dotNetRef) {
        const state = layouts.get(containerId);
        const container = document.getElementById(containerId);
        if (!state || !container) {
            return false;
        }

        state.dragRef = dotNetRef;
        if (state.onPointerDown) {
            return true;
        }

        state.onPointerDown = down => {
            if (down.button !== 0) {
                return;
            }
            const handle = down.target.closest && down.target.closest('.drag-handle');
            const source = handle && handle.closest('.masonry-item');
            if (!source || source.parentElement !== container) {
                return;
            }

            down.preventDefault();
            let dragging = false;
            let target = null;
            let before = true;

            const clearMarks = () => {
                if (target) {
                    target.classList.remove('drop-above', 'drop-below');
                }
            };

            const onMove = move => {
                if (!dragging) {
                    if (Math.hypot(move.clientX - down.clientX, move.clientY - down.clientY) < DRAG_THRESHOLD_PX) {
                        return;
                    }
                    dragging = true;
                    source.classList.add('dragging');
                }
                const under = document.elementFromPoint(move.clientX, move.clientY);
                const item = under && under.closest('.masonry-item');
                const next = item && item !== source && item.parentElement === container ? item : null;
                clearMarks();
                target = next;
                if (target) {
                    const rect = target.getBoundingClientRect();
                    before = move.clientY < rect.top + rect.height / 2;
                    target.classList.add(before ? 'drop-above' : 'drop-below');
                }
            };

            const onUp = up => {
                document.removeEventListener('pointermove', onMove);
                document.removeEventListener('pointerup', onUp);
                document.removeEventListener('pointercancel', onUp);
                clearMarks();
                source.classList.remove('dragging');
                if (!dragging || up.type === 'pointercancel') {
                    return;
                }

                const sourceId = source.dataset.cardId;
                const ref = state.dragRef;
                if (target) {
                    invoke(ref, 'OnCardReordered', sourceId, target.dataset.cardId, before);
                    return;
                }

                const rect = container.getBoundingClientRect();
                if (up.clientX < rect.left || up.clientX > rect.right || up.clientY < rect.top || up.clientY > rect.bottom) {
                    return;
                }

                let column = 0;
                let peers = itemsOf(container).filter(el => el !== source);
                if (!isSingleColumn(container, state)) {
                    const { step } = metrics(container, state);
                    column = clamp(Math.floor((up.clientX - rect.left) / step), 0, state.columns - 1);
                    peers = peers.filter(el => (parseInt(el.dataset.column, 10) || 0) === column);
                }
                const position = peers.filter(el => {
                    const r = el.getBoundingClientRect();
                    return r.top + r.height / 2 < up.clientY;
                }).length;
                invoke(ref, 'OnCardMovedToColumn', sourceId, column + 1, position, null);
            };

            document.addEventListener('pointermove', onMove);
            document.addEventListener('pointerup', onUp);
            document.addEventListener('pointercancel', onUp);
        };
        container.addEventListener('pointerdown', state.onPointerDown);
        return true;
    }

    function getViewportWidth() {
        return Math.round(window.innerWidth || document.documentElement.clientWidth || 0);
    }

    function registerViewportWatcher(containerId, dotNetRef) {
        unregisterViewportWatcher(containerId);
        let timer = 0;
        const listener = () => {
            clearTimeout(timer);
            timer = setTimeout(() => invoke(dotNetRef, 'OnViewportWidthChanged', getViewportWidth()), 150);
        };
        listener.cancel = () => clearTimeout(timer);
        window.addEventListener('resize', listener);
        watchers.set(containerId, listener);
    }

    function unregisterViewportWatcher(containerId) {
        const listener = watchers.get(containerId);
        if (listener) {
            listener.cancel();
            window.removeEventListener('resize', listener);
            watchers.delete(containerId);
        }
    }

    // Dragging the handle sets the content element's height (clamped to min..max); the final
    // height goes to OnContentHeightDragEnded.
    function initCardHeightResizer(handleId, contentContainerId, dotNetRef, minHeightPx, maxHeightPx) {
        disposeCardHeightResizer(handleId);
        const handle = document.getElementById(handleId);
        if (!handle) {
            return;
        }

        const listener = down => {
            const content = document.getElementById(contentContainerId);
            if (!content || down.button !== 0) {
                return;
            }
            down.preventDefault();
            const startY = down.clientY;
            const startHeight = content.getBoundingClientRect().height;
            let height = startHeight;

            const onMove = move => {
                height = clamp(startHeight + move.clientY - startY, minHeightPx, maxHeightPx);
                content.style.height = `${height}px`;
            };
            const onUp = () => {
                document.removeEventListener('pointermove', onMove);
                document.removeEventListener('pointerup', onUp);
                document.removeEventListener('pointercancel', onUp);
                document.body.style.userSelect = '';
                if (height !== startHeight) {
                    invoke(dotNetRef, 'OnContentHeightDragEnded', Math.round(height));
                }
            };
            document.body.style.userSelect = 'none';
            document.addEventListener('pointermove', onMove);
            document.addEventListener('pointerup', onUp);
            document.addEventListener('pointercancel', onUp);
        };
        handle.addEventListener('pointerdown', listener);
        resizers.set(handleId, { handle, listener });
    }

    function disposeCardHeightResizer(handleId) {
        const entry = resizers.get(handleId);
        if (entry) {
            entry.handle.removeEventListener('pointerdown', entry.listener);
            resizers.delete(handleId);
        }
    }

    window.cardMasonry = {
        init,
        refresh,
        dispose,
        initDragDrop,
        getViewportWidth,
        registerViewportWatcher,
        unregisterViewportWatcher,
        initCardHeightResizer,
        disposeCardHeightResizer
    };
})();
