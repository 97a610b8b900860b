// Part of the Teigha stand-in: prints the block records of the DWG file named by its argument, read with libredwg,
// as JSON; when the file is missing or no drawing, says why in one line on standard error and exits non-zero.
import { readFileSync } from 'fs';
import { LibreDwg } from '@mlightcad/libredwg-web';

const file = process.argv[2];
try {
    const libredwg = await LibreDwg.create(new URL('node_modules/@mlightcad/libredwg-web/wasm/', import.meta.url).pathname);
    libredwg.FS.writeFile('drawing.dwg', readFileSync(file));
    const result = libredwg.dwg_read_file('drawing.dwg');
    // 128 (Dwg_Error.CLASSESNOTFOUND) and above are critical.
    if (result.error >= 128) throw new Error(`${file} is no readable drawing (libredwg error code ${result.error})`);
    const db = libredwg.convert(result.data);
    console.log(JSON.stringify(db.tables.BLOCK_RECORD.entries.map(record => record.entities.map(e => ({ type: e.type, text: e.text })))));
} catch (e) {
    console.error(e.message);
    process.exitCode = 1;
}
