// Stands in for DevExpress Blazor: hands a file made by DxGrid.ExportToXlsxAsync to the browser as a download, and focuses the editor of a clicked cell.
export function downloadFile(fileName, bytes) {
    const url = URL.createObjectURL(new Blob([bytes], { type: "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" }));
    const a = document.createElement("a");
    a.href = url;
    a.download = fileName;
    document.body.appendChild(a);
    a.click();
    a.remove();
    URL.revokeObjectURL(url);
}

// Focuses the editor in cell td and takes the focus back from the row's other editors (which focus themselves when drawn) until the user clicks or types.
export function focusEditor(td) {
    const el = td?.querySelector('input,textarea,select'), row = td?.parentElement;
    if (!el) return;
    const back = e => e.target !== el && el.focus(), stop = () => row.removeEventListener('focusin', back);
    row.addEventListener('focusin', back);
    document.addEventListener('mousedown', stop, { capture: true, once: true });
    document.addEventListener('keydown', stop, { capture: true, once: true });
    el.focus();
}
