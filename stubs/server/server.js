// Stand-in for the game's server (the real one is not available here): one process on 127.0.0.1,
// port PORT (default 8650). It is the game endpoint (socket.io at /socket.io: the login push, every
// request the game emits answered as [error, body], the push events), the battle endpoint (socket.io
// at /battle/socket.io, see battle.js) and an HTTP file server (/bundle, /assets, /music, /replay,
// /news). State lives in memory. Settings (environment): PORT, PUBLIC_URL, BATTLE_URL, ASSETS_DIR,
// BUNDLE_DIR, MUSIC_DIR, NEWS_FILE, TABLES_DIR, APP_VERSION, ASSET_VERSION, MAINTENANCE_UNTIL,
// SUSPEND (refund|hack), NOTICE, FESTIVAL (survival|concours), FESTIVAL_STATE (playing|coming|ended),
// FESTIVAL_END_MS (a playing contest ends that long after the first connection),
// MATCH_AI_WAIT_MS, REDEEM_CODES, MUSIC_IDS, START_* (first currencies, stamps, coupons, stones), SERVER_LOG=1.
'use strict';

const http = require('http');
const fs = require('fs');
const path = require('path');
const { Server } = require('socket.io');
const G = require('./game');
const battle = require('./battle');

const env = process.env;
const PORT = G.num(env.PORT, 8650);
const HOST = '127.0.0.1';
const PUBLIC_URL = (env.PUBLIC_URL || `http://${HOST}:${PORT}`).replace(/\/+$/, '');
const ASSETS_DIR = env.ASSETS_DIR || path.join(__dirname, '../../assets');
const ROOTS = {
    bundle: env.BUNDLE_DIR || path.join(ASSETS_DIR, 'bundle'),
    assets: ASSETS_DIR,
    music: env.MUSIC_DIR || path.join(ASSETS_DIR, 'music'),
};
const NEWS_FILE = env.NEWS_FILE || path.join(ASSETS_DIR, 'news.json');
const LOG = env.SERVER_LOG === '1';

function log(...args) { if (LOG) console.log(new Date().toISOString(), ...args); }

//------------------------------------------------------------------------------ HTTP files

function sendFile(res, file)
{
    fs.stat(file, (err, st) =>
    {
        if (err || !st.isFile()) { res.writeHead(404); res.end('not found'); return; }
        res.writeHead(200, { 'Content-Type': 'application/octet-stream', 'Content-Length': st.size });
        fs.createReadStream(file).pipe(res);
    });
}

function onHttp(req, res)
{
    let url;
    try { url = decodeURIComponent(req.url.split('?')[0]); }
    catch (e) { res.writeHead(400); res.end(); return; }
    const parts = url.split('/').filter((s) => s.length > 0);
    const top = parts.shift();
    if (req.method !== 'GET' && req.method !== 'HEAD') { res.writeHead(405); res.end(); return; }
    if (parts.some((s) => s === '..' || s.includes('\\')))
    {
        res.writeHead(400); res.end(); return;
    }
    log('GET', url);
    if (top === 'replay' && parts.length === 1)
    {
        const data = G.S.replays.get(parts[0]);
        if (!data) { res.writeHead(404); res.end('not found'); return; }
        res.writeHead(200, { 'Content-Type': 'application/octet-stream', 'Content-Length': data.length });
        res.end(data);
    }
    else if (top === 'news' && parts.length === 0)
    {
        fs.readFile(NEWS_FILE, (err, data) =>
        {
            res.writeHead(200, { 'Content-Type': 'application/json' });
            res.end(err ? '[]' : data);
        });
    }
    else if (ROOTS[top] && parts.length > 0)
    {
        sendFile(res, path.join(ROOTS[top], ...parts));
    }
    else
    {
        res.writeHead(404);
        res.end('not found');
    }
}

const httpServer = http.createServer(onHttp);

//------------------------------------------------------------------------------ the game endpoint

const online = new Map(); // uid -> connection { socket, acc, uuid, ... }
const io = new Server(httpServer, { path: '/socket.io' });
const battleIo = new Server(httpServer, { path: '/battle/socket.io' });

G.hub.send = (uid, event, ...args) =>
{
    const c = online.get(uid);
    if (c) { log('push', uid, event); c.socket.emit(event, ...args); }
};
G.hub.broadcast = (event, ...args) =>
{
    for (const c of online.values()) c.socket.emit(event, ...args);
};
G.hub.status = (uid) => battle.status(uid, online.has(uid));

// MAINTENANCE_UNTIL (ms since the epoch, or a date): connections are refused until then, the error
// message being that time, which the login screen shows as the maintenance end.
function maintenanceUntil()
{
    const v = env.MAINTENANCE_UNTIL;
    if (!v) return 0;
    const t = /^\d+$/.test(v) ? Number(v) : Date.parse(v);
    return Number.isFinite(t) ? t : 0;
}

io.use((socket, next) =>
{
    const until = maintenanceUntil();
    if (until > Date.now()) return next(new Error(String(until)));
    next();
});

function login(conn, acc)
{
    const old = online.get(acc.uid);
    if (old && old !== conn)
    {
        log('overlap', acc.uid);
        old.acc = null;
        old.socket.emit('event_overlap');
        setTimeout(() => old.socket.disconnect(true), 200);
    }
    conn.acc = acc;
    online.set(acc.uid, conn);
    log('login', acc.uid, acc.name);
    conn.socket.emit('login', 0, G.loginBody(acc, conn.uuid, conn.playkey));
    if (env.NOTICE) conn.socket.emit('event_notice', { notice: [{ id: 1, body: env.NOTICE }] });
}

io.on('connection', (socket) =>
{
    const q = socket.handshake.query;
    const conn = { socket: socket, acc: null, uuid: String(q.uuid || ''), playkey: String(q.playkey || '') };
    const linkcode = String(q.linkcode || 'NO');
    const linkid = String(q.linkid || '') || conn.uuid;
    log('connect', linkcode, linkid);
    const acc = G.findByLink(linkcode, linkid);
    if (acc) login(conn, acc);
    else socket.emit('login', 1, G.loginBody(null, conn.uuid, ''));

    socket.onAny((method, ...args) =>
    {
        const ack = typeof args[args.length - 1] === 'function' ? args.pop() : null;
        const handler = Object.prototype.hasOwnProperty.call(G.H, method) ? G.H[method] : null;
        let result;
        if (!handler) result = [G.E.UNKNOWN];
        else if (!conn.acc && method !== 'createUser') result = [G.E.NO_ACCOUNT];
        else
        {
            try { result = handler(conn, args[0] || {}, args[1]); }
            catch (e) { console.error(method, e); result = [G.E.UNKNOWN]; }
        }
        log('request', method, JSON.stringify(args[0] === undefined ? null : args[0]), '->', result[0]);
        if (ack) ack(result[0], result[1] === undefined ? {} : result[1]);
        if (result[2]) setTimeout(result[2], 100);
        if (method === 'createUser' && result[0] === 0) setTimeout(() => login(conn, conn.created), 100);
    });

    socket.on('disconnect', () =>
    {
        const a = conn.acc;
        if (a && online.get(a.uid) === conn)
        {
            online.delete(a.uid);
            a.logouttime = Date.now();
            battle.onGameDisconnect(a.uid);
        }
        log('disconnect', a ? a.uid : '-');
    });
});

battle.attach(battleIo, env.BATTLE_URL || PUBLIC_URL + '/battle');

httpServer.listen(PORT, HOST, () =>
{
    console.log(`game server stand-in listening on http://${HOST}:${PORT}`);
});
