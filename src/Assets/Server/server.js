// Preview server: serves a project folder on http://localhost:<port>.
// Usage: node server.js [folder] [port]   (folder: current directory, port: $PORT or 3000)
const http = require('http');
const fs = require('fs');
const path = require('path');

const root = path.resolve(process.argv[2] || process.cwd());
const port = Number(process.argv[3] || process.env.PORT || 3000);

const types = {
    '.html': 'text/html; charset=utf-8',
    '.js': 'text/javascript; charset=utf-8',
    '.mjs': 'text/javascript; charset=utf-8',
    '.css': 'text/css; charset=utf-8',
    '.json': 'application/json; charset=utf-8',
    '.png': 'image/png',
    '.jpg': 'image/jpeg',
    '.jpeg': 'image/jpeg',
    '.svg': 'image/svg+xml',
    '.glb': 'model/gltf-binary',
    '.gltf': 'model/gltf+json',
    '.bin': 'application/octet-stream',
    '.hdr': 'image/vnd.radiance',
    '.usdz': 'model/vnd.usdz+zip',
    '.wasm': 'application/wasm',
    '.ico': 'image/x-icon',
};

function send(res, status, text) {
    res.writeHead(status, { 'Content-Type': 'text/plain; charset=utf-8' });
    res.end(text);
}

const server = http.createServer((req, res) => {
    console.log(`${new Date().toISOString()} ${req.method} ${req.url}`);
    if (req.method !== 'GET' && req.method !== 'HEAD') return send(res, 405, 'Method Not Allowed');

    let urlPath;
    try {
        urlPath = decodeURIComponent(new URL(req.url, 'http://localhost').pathname);
    } catch {
        return send(res, 400, 'Bad Request');
    }
    let file = path.join(root, urlPath);
    if (file !== root && !file.startsWith(root + path.sep)) return send(res, 403, 'Forbidden');

    fs.stat(file, (err, stat) => {
        if (!err && stat.isDirectory()) {
            file = path.join(file, 'index.html');
        }
        fs.stat(file, (err2, stat2) => {
            if (err2 || !stat2.isFile()) return send(res, 404, 'Not Found');
            res.writeHead(200, {
                'Content-Type': types[path.extname(file).toLowerCase()] || 'application/octet-stream',
                'Content-Length': stat2.size,
                'Cache-Control': 'no-cache',
            });
            if (req.method === 'HEAD') return res.end();
            fs.createReadStream(file).pipe(res);
        });
    });
});

server.on('error', (err) => {
    console.error(`Server error: ${err.message}`);
    process.exit(1);
});

server.listen(port, 'localhost', () => {
    console.log(`Serving ${root} at http://localhost:${port}/`);
});
