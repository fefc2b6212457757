// Writes the JSON save fixtures the game's way: file1.rpgsave with the npm package lz-string,
// file1-marked.rpgsave with the marker and base64 raw deflate, file1.rmmzsave with zlib, a
// byte a character. Run from this folder, with lz-string installed where node finds it:
//   npm install --prefix /tmp/lz lz-string@1.5.0 && NODE_PATH=/tmp/lz/node_modules node make_json_fixtures.js
const fs = require('fs');
const zlib = require('zlib');
const LZString = require('lz-string');

// MV: objects carry "@c" ids, member arrays are mostly wrapped in {"@c", "@a"}.
const mv = {
  system: { '@c': 1, '@': 'Game_System', _saveEnabled: true },
  switches: { '@c': 2, '@': 'Game_Switches', _data: { '@c': 3, '@a': [null, true] } },
  variables: { '@c': 4, '@': 'Game_Variables', _data: [null, 150, 7] },
  actors: { '@c': 5, '@': 'Game_Actors', _data: { '@c': 6, '@a': [null, {
    '@c': 7, '@': 'Game_Actor', _name: 'ハロルド', _hp: 450,
    _exp: { '@c': 8, 1: 1200 }, _paramPlus: { '@c': 9, '@a': [0, 0, 15, 0, 0, 0, 0, 0] } }] } },
  party: { '@c': 10, '@': 'Game_Party', _gold: 1200, _items: { '@c': 11, 1: 3, 2: 1 },
    _weapons: { '@c': 12, 1: 1 }, _armors: { '@c': 13 }, _actors: { '@c': 14, '@a': [1] } },
  map: { '@c': 15, '@': 'Game_Map', _mapId: 3, _displayX: 1.5 },
};
const mvJson = JSON.stringify(mv);
fs.writeFileSync('file1.json', mvJson);
fs.writeFileSync('file1.rpgsave', LZString.compressToBase64(mvJson));
fs.writeFileSync('file1-marked.rpgsave',
  '@@__BRARALIX_PROSAVE__@@' + zlib.deflateRawSync(Buffer.from(mvJson, 'utf8')).toString('base64'));

// MZ: only "@" class names, plain arrays.
const mz = JSON.parse(mvJson, (key, value) => {
  if (value && typeof value === 'object' && !Array.isArray(value)) {
    if ('@a' in value) return value['@a'];
    delete value['@c'];
  }
  return value;
});
const zipped = zlib.deflateSync(Buffer.from(JSON.stringify(mz), 'utf8'), { level: 1 });
fs.writeFileSync('file1.rmmzsave', Buffer.from(zipped.toString('latin1'), 'utf8'));
