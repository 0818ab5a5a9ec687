// Client.Components: window functions the components call through IJSRuntime.
(() => {
    const on = (type, fn) => document.addEventListener(type, fn, true);

    // ShortcutHeader: F-keys lose their browser default; every keyup goes to HandleKeyup(key, ctrl, shift, alt).
    window.StartShortcut = ref => {
        const fkey = e => e.key && e.key.length > 1 && e.key.startsWith('F');
        document.addEventListener('keydown', e => { if (fkey(e)) e.preventDefault(); });
        document.addEventListener('keyup', e => {
            if (fkey(e) || e.ctrlKey || e.shiftKey || e.altKey) e.preventDefault();
            ref.invokeMethodAsync('HandleKeyup', e.key, e.ctrlKey, e.shiftKey, e.altKey);
        });
    };

    // QUAVINEXInput / QUAVINEXFloatingInput: keydown on [quavinex-id="id"] (may render later) -> HandleKeyDown(key).
    window.handleInputKeyPress = (ref, id) => {
        on('keydown', e => { if (e.target.closest && e.target.closest(`[quavinex-id="${id}"]`)) ref.invokeMethodAsync('HandleKeyDown', e.key); });
    };

    // Select all text on focus for the marked inputs (the attribute may sit on the input or a wrapper).
    window.InitalizeInputFocus = () => {
        if (window.InitalizeInputFocus.done) return;
        window.InitalizeInputFocus.done = true;
        on('focusin', e => {
            const t = e.target;
            if (t.select && t.closest && t.closest('[quavinex-on-focus-select-all],[quavinex-on-focus-select-all-date]')) setTimeout(() => t.select());
        });
    };

    // QuavinexSelectBox: keyup on #inputId -> KeyUpQuavinexSelectBoxComp(KeyboardEventArgs).
    window.quavinexSelectBoxCompKeyUp = (ref, inputId) => {
        on('keyup', e => {
            if (e.target.id !== inputId) return;
            const { key, code, ctrlKey, shiftKey, altKey, metaKey, repeat, location, type } = e;
            ref.invokeMethodAsync('KeyUpQuavinexSelectBoxComp', { key, code, ctrlKey, shiftKey, altKey, metaKey, repeat, location, type });
        });
    };

    // QuavinexTooltipButton: bootstrap 5 tooltips.
    window.SetTooltips = () => document.querySelectorAll('[data-bs-toggle=tooltip]').forEach(el => bootstrap.Tooltip.getOrCreateInstance(el));
    window.DisposeTooltip = id => { const el = document.getElementById(id), t = el && bootstrap.Tooltip.getInstance(el); if (t) t.dispose(); };

    // TabPageLayout: HTML5 drag and drop of the tab headers -> OnDragDropped([{oldIndex, newIndex}]) for every moved tab.
    const tabSel = '.quavinex-dx-tabs .tab-item';
    let tabRef = null, dragFrom = -1;
    const tabs = () => [...document.querySelectorAll(tabSel)];
    const tabOf = e => e.target.closest ? e.target.closest(tabSel) : null;
    window.setDraggableTabs = ref => {
        tabs().forEach(t => t.draggable = true);
        if (tabRef) { tabRef = ref; return; }
        tabRef = ref;
        on('mouseover', e => { const t = tabOf(e); if (t) t.draggable = true; });
        on('dragstart', e => { const t = tabOf(e); dragFrom = t ? tabs().indexOf(t) : -1; if (t) e.dataTransfer.effectAllowed = 'move'; });
        on('dragover', e => { if (dragFrom >= 0 && tabOf(e)) e.preventDefault(); });
        on('dragend', () => dragFrom = -1);
        on('drop', e => {
            const t = tabOf(e);
            if (dragFrom < 0 || !t) return;
            e.preventDefault();
            const to = tabs().indexOf(t), order = tabs().map((_, i) => i);
            order.splice(to, 0, order.splice(dragFrom, 1)[0]);
            dragFrom = -1;
            const moved = order.map((oldIndex, newIndex) => ({ oldIndex, newIndex })).filter(m => m.oldIndex !== m.newIndex);
            if (moved.length) tabRef.invokeMethodAsync('OnDragDropped', moved);
        });
    };

    // QUAVINEXPhoneInput: country flag dropdown for every .phone-input-container; safe to call again.
    const countries = [['TR', '+90', 'Türkiye'], ['US', '+1', 'United States'], ['DE', '+49', 'Deutschland'], ['GB', '+44', 'United Kingdom'],
        ['FR', '+33', 'France'], ['NL', '+31', 'Nederland'], ['AZ', '+994', 'Azərbaycan']];
    const flag = c => String.fromCodePoint(...[...c].map(ch => 0x1F1A5 + ch.charCodeAt(0)));
    window.phoneInput = {
        initAll: () => document.querySelectorAll('.phone-input-container').forEach(box => {
            if (box.dataset.phoneInit) return;
            box.dataset.phoneInit = '1';
            const list = box.querySelector('[id^="quavinex-phone-country-list-"]'), drop = box.querySelector('.country-dropdown'),
                btn = box.querySelector('.flag-button-clean'), disp = box.querySelector('.flag-display');
            if (!list || !drop || !btn || !disp) return;
            const set = c => { disp.textContent = flag(c[0]); disp.title = `${c[2]} (${c[1]})`; box.dataset.country = c[0]; };
            list.innerHTML = '';
            countries.forEach(c => {
                const item = document.createElement('div');
                item.className = 'flag-item px-2 py-1';
                item.style.cursor = 'pointer';
                item.textContent = `${flag(c[0])} ${c[2]} ${c[1]}`;
                item.onclick = () => { set(c); drop.style.display = 'none'; };
                list.appendChild(item);
            });
            set(countries[0]);
            btn.onclick = e => { e.stopPropagation(); drop.style.display = drop.style.display === 'none' ? 'block' : 'none'; };
            document.addEventListener('click', e => { if (!drop.contains(e.target)) drop.style.display = 'none'; });
        })
    };
})();
