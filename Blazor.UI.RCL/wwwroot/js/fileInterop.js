// File and folder pickers for FileInteropService (imported as an ES module).
// A page can only learn the names of what the user picks, so the name is returned
// (for a folder, the picked folder's name); null when the picker is closed without a choice.

function pick(configure, readResult) {
    return new Promise(resolve => {
        const input = document.createElement('input');
        input.type = 'file';
        input.style.display = 'none';
        configure(input);
        let settled = false;
        const finish = value => {
            if (!settled) {
                settled = true;
                input.remove();
                resolve(value);
            }
        };
        input.addEventListener('change', () => finish(input.files && input.files.length ? readResult(input.files) : null));
        input.addEventListener('cancel', () => finish(null));
        document.body.appendChild(input);
        input.click();
    });
}

export function pickFile(filters) {
    return pick(input => {
        if (filters) {
            input.accept = filters;
        }
    }, files => files[0].name);
}

export function pickDirectory(startingDirectory) {
    return pick(input => {
        input.webkitdirectory = true;
        input.multiple = true;
    }, files => {
        const relative = files[0].webkitRelativePath || files[0].name;
        return relative.split('/')[0];
    });
}
