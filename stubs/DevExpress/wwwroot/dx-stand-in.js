// Stands in for DevExpress Blazor's client script (served as _content/DevExpress.Blazor/dx-stand-in.js) and, when the theme's own script is absent, for its KTThemeMode and KTDrawer objects.
window.KTThemeMode ??= { getMode: () => document.documentElement.getAttribute('data-bs-theme') === 'dark' ? 'dark' : 'light' };
window.KTDrawer ??= { createInstances() { } };
window.DxStandIn = {
    // Places el (position:fixed) under the element matching sel and closes it (ref.OutsideClick) on a mousedown outside it.
    dropDown(el, sel, keepOnTarget, ref) {
        const target = sel && document.querySelector(sel);
        if (!el) return;
        if (target) {
            const r = target.getBoundingClientRect();
            el.style.left = r.left + 'px';
            el.style.top = r.bottom + 'px';
            if (!el.style.minWidth) el.style.minWidth = r.width + 'px';
        }
        const handler = e => {
            if (!el.isConnected || el.style.display === 'none') return document.removeEventListener('mousedown', handler, true);
            if (el.contains(e.target) || (keepOnTarget && target && target.contains(e.target))) return;
            document.removeEventListener('mousedown', handler, true);
            ref.invokeMethodAsync('OutsideClick');
        };
        document.addEventListener('mousedown', handler, true);
    },
    // Gives el (position:fixed) the box of the element matching sel.
    cover(el, sel) {
        const target = document.querySelector(sel);
        if (!el || !target) return;
        const r = target.getBoundingClientRect();
        Object.assign(el.style, { left: r.left + 'px', top: r.top + 'px', width: r.width + 'px', height: r.height + 'px' });
    },
    showPicker(el) {
        try { el.showPicker(); } catch { el?.focus(); }
    },
    // Calls ref.SetActive(matches) now and whenever the media query flips.
    breakpoint(ref, query) {
        const m = matchMedia(query), report = () => ref.invokeMethodAsync('SetActive', m.matches);
        m.addEventListener('change', report);
        report();
    },
    // Wires the external select button and drop zone to the file input; posts each accepted file (fetch, multipart field o.name) to o.url.
    upload(ref, input, o) {
        const overClasses = (o.over || '').split(' ').filter(c => c);
        const send = list => {
            let files = [...list].filter(f => (!o.accept.length || o.accept.some(x => f.name.toLowerCase().endsWith(x.toLowerCase()))) && (!o.max || f.size <= o.max));
            if (!o.multiple) files = files.slice(0, 1);
            if (!files.length) return;
            ref.invokeMethodAsync('Selected', files.map(f => ({ name: f.name, size: f.size })));
            files.forEach(f => {
                const data = new FormData();
                data.append(o.name, f);
                fetch(o.url, { method: 'POST', body: data }).then(r => { if (r.ok) ref.invokeMethodAsync('Uploaded', f.name); });
            });
        };
        input.addEventListener('change', () => { send(input.files); input.value = ''; });
        const button = o.button && document.querySelector(o.button);
        if (button) button.addEventListener('click', e => { e.preventDefault(); input.click(); });
        const zone = o.zone && document.querySelector(o.zone);
        if (zone) {
            zone.addEventListener('dragover', e => { e.preventDefault(); zone.classList.add(...overClasses); });
            zone.addEventListener('dragleave', () => zone.classList.remove(...overClasses));
            zone.addEventListener('drop', e => { e.preventDefault(); zone.classList.remove(...overClasses); send(e.dataTransfer.files); });
        }
    }
};
