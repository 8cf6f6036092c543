// Battles for the game server stand-in: random matching by arena (an AI opponent when nobody else
// waits), friend challenges, and the battle endpoint that BattleNet connects to ("{addr}/socket.io/"
// with query roomid and uid): rooms by roomid, each player's "sync" relayed to the other as
// "event_sync", "event_disconnect" when the other drops, "event_clear" when the battle is over.
'use strict';

const G = require('./game');
const T = require('./tables');
const crypto = require('crypto');

const { S, H, hub, summary, play, num } = G;

const AI_WAIT_MS = num(process.env.MATCH_AI_WAIT_MS, 3000);
const CHALLENGE_MS = 30000;
const SYNC_ACK_RESULT = 18; // BattleNet.SyncMethod.AckResult

const queue = new Map();      // uid -> { arena, stones, timer }
const challenges = new Map(); // challenged uid -> { from, musicid, noteid, stones, expire, timer }
const rooms = new Map();      // roomid -> { id, players: Map uid -> { socket, acked, left }, cleared }
const ctx = { battleUrl: '', io: null };

function stonesOf(acc, uids)
{
    return (uids || []).map((u) => acc.stones.find((s) => s[0] === num(u))).filter((s) => s);
}

function pickMusic(noteid)
{
    const list = T.musicsWithNote(noteid);
    return list.length ? list[crypto.randomInt(list.length)] : 1;
}

function roomOf(uid)
{
    for (const r of rooms.values()) if (!r.cleared && r.players.has(uid) && !r.players.get(uid).left) return r;
    return null;
}

function busy(uid)
{
    return queue.has(uid) || challenges.has(uid) || roomOf(uid) !== null;
}

function opponent(acc, stones) { return Object.assign(summary(acc), { stoneslot: stones }); }

// Two players (each { acc, stones }) start a battle: a room and a play key each, event_match to both.
function startBattle(a, b, musicid, noteid)
{
    const room = { id: crypto.randomBytes(8).toString('hex'), players: new Map(), cleared: false };
    rooms.set(room.id, room);
    for (const [me, other] of [[a, b], [b, a]])
    {
        room.players.set(me.acc.uid, { socket: null, acked: false, left: false });
        const user = opponent(other.acc, other.stones);
        const playkey = play(me.acc, { mode: 'battle', musicid: musicid, noteid: noteid, roomid: room.id, other: user, stones: me.stones });
        hub.send(me.acc.uid, 'event_match', { matchtype: 0, addr: ctx.battleUrl, roomid: room.id, playkey: playkey, musicid: musicid, noteid: noteid, user: user });
    }
}

function startAI(acc)
{
    const entry = queue.get(acc.uid);
    if (!entry) return;
    queue.delete(acc.uid);
    const musicid = pickMusic(entry.arena);
    const ai = { uid: 0, name: 'AI', nation: 'UN', sp: acc.sp, bp: acc.bp, image: '', stoneslot: [] };
    const playkey = play(acc, { mode: 'battle', musicid: musicid, noteid: entry.arena, other: ai, stones: entry.stones });
    hub.send(acc.uid, 'event_match', { matchtype: 1, addr: '', roomid: '', playkey: playkey, musicid: musicid, noteid: entry.arena, user: ai });
}

function leaveQueue(uid)
{
    const entry = queue.get(uid);
    if (entry) { clearTimeout(entry.timer); queue.delete(uid); }
}

// The battle of this player is over for it: event_clear, then its battle socket is closed.
function clearPlayer(room, uid)
{
    const p = room && room.players.get(uid);
    if (!p) return;
    p.left = true;
    if (p.socket)
    {
        const socket = p.socket;
        socket.emit('event_clear');
        setTimeout(() => socket.disconnect(true), 300);
    }
    if (Array.from(room.players.values()).every((x) => x.left)) { room.cleared = true; rooms.delete(room.id); }
}

//------------------------------------------------------------------------------ requests

H.match = (c, p) =>
{
    const acc = c.acc;
    if (busy(acc.uid)) return [G.E.FAIL];
    const arena = num(p && p.noteid);
    if (arena > acc.arena) return [G.E.FAIL];
    const stones = stonesOf(acc, p && p.stoneslot);
    return [0, {}, () =>
    {
        for (const [uid, other] of queue)
        {
            if (uid !== acc.uid && other.arena === arena)
            {
                leaveQueue(uid);
                startBattle({ acc: S.accounts.get(uid), stones: other.stones }, { acc: acc, stones: stones }, pickMusic(arena), arena);
                return;
            }
        }
        const entry = { arena: arena, stones: stones, timer: null };
        if (AI_WAIT_MS >= 0) entry.timer = setTimeout(() => startAI(acc), AI_WAIT_MS);
        queue.set(acc.uid, entry);
    }];
};

H.cancelMatch = (c) => { leaveQueue(c.acc.uid); return [0, {}]; };

H.voidMatch = (c, p) =>
{
    const pl = S.plays.get(p && p.playkey);
    if (pl && pl.uid === c.acc.uid) S.plays.delete(p.playkey);
    return [0, {}];
};

H.leave = (c) =>
{
    leaveQueue(c.acc.uid);
    const room = roomOf(c.acc.uid);
    if (room)
    {
        const p = room.players.get(c.acc.uid);
        p.left = true;
        if (p.socket) p.socket.disconnect(true);
        if (Array.from(room.players.values()).every((x) => x.left)) { room.cleared = true; rooms.delete(room.id); }
    }
    return [0, {}];
};

const saveMatch = H.saveMatch;
H.saveMatch = (c, p) =>
{
    const pl = S.plays.get(p && p.playkey);
    const result = saveMatch(c, p);
    if (result[0] === 0 && pl && pl.roomid) clearPlayer(rooms.get(pl.roomid), c.acc.uid);
    return result;
};

H.playAI = (c) =>
{
    const acc = c.acc;
    const noteid = Math.max(0, acc.arena);
    const musicid = pickMusic(noteid);
    const user = { uid: 0, name: 'AI', nation: 'UN', sp: acc.sp, bp: acc.bp, image: '' };
    return [0, { playkey: play(acc, { mode: 'battle', musicid: musicid, noteid: noteid, other: user, stones: [] }), musicid: musicid, noteid: noteid, user: user }];
};

H.requestChallenge = (c, p) =>
{
    const acc = c.acc;
    const target = S.accounts.get(num(p && p.uid));
    if (!target || target.uid === acc.uid || hub.status(target.uid) !== 1 || busy(target.uid) || busy(acc.uid)) return [G.E.FAIL];
    const noteid = num(p.noteid);
    const musicid = num(p.musicid) > 0 ? num(p.musicid) : pickMusic(noteid);
    const stones = stonesOf(acc, p.stoneslot);
    const ch = { from: acc.uid, musicid: musicid, noteid: noteid, stones: stones, expire: Date.now() + CHALLENGE_MS };
    ch.timer = setTimeout(() => { if (challenges.get(target.uid) === ch) challenges.delete(target.uid); }, CHALLENGE_MS + 5000);
    challenges.set(target.uid, ch);
    hub.send(target.uid, 'event_requestChallenge', { expire: ch.expire, user: Object.assign(opponent(acc, stones), { musicid: musicid, noteid: noteid }) });
    return [0, { expire: ch.expire }];
};

H.cancelChallenge = (c, p) =>
{
    const uid = num(p && p.uid);
    const ch = challenges.get(uid);
    if (ch && ch.from === c.acc.uid)
    {
        clearTimeout(ch.timer);
        challenges.delete(uid);
        hub.send(uid, 'event_cancelChallenge');
    }
    return [0, {}];
};

H.refuseChallenge = (c, p) =>
{
    const ch = challenges.get(c.acc.uid);
    if (!ch) return [G.E.FAIL];
    clearTimeout(ch.timer);
    challenges.delete(c.acc.uid);
    hub.send(ch.from, 'event_refuseChallenge', { status: num(p && p.status) });
    return [0, {}];
};

H.acceptChallenge = (c, p) =>
{
    const acc = c.acc;
    const ch = challenges.get(acc.uid);
    const from = ch && S.accounts.get(ch.from);
    if (!from || hub.status(from.uid) === 0) return [G.E.FAIL];
    clearTimeout(ch.timer);
    challenges.delete(acc.uid);
    const stones = stonesOf(acc, p && p.stoneslot);
    return [0, {}, () => startBattle({ acc: from, stones: ch.stones }, { acc: acc, stones: stones }, ch.musicid, ch.noteid)];
};

// A game connection of this player closed.
function onGameDisconnect(uid)
{
    leaveQueue(uid);
    const ch = challenges.get(uid);
    if (ch) { clearTimeout(ch.timer); challenges.delete(uid); hub.send(ch.from, 'event_refuseChallenge', { status: 1 }); }
    for (const [target, x] of challenges)
    {
        if (x.from === uid) { clearTimeout(x.timer); challenges.delete(target); hub.send(target, 'event_cancelChallenge'); }
    }
}

//------------------------------------------------------------------------------ the battle endpoint

function attach(io, battleUrl)
{
    ctx.io = io;
    ctx.battleUrl = battleUrl;
    io.use((socket, next) =>
    {
        const q = socket.handshake.query;
        const room = rooms.get(String(q.roomid));
        if (!room || room.cleared || !room.players.has(num(q.uid))) return next(new Error('invalid room'));
        next();
    });
    io.on('connection', (socket) =>
    {
        const q = socket.handshake.query;
        const room = rooms.get(String(q.roomid));
        const uid = num(q.uid);
        const me = room.players.get(uid);
        if (me.socket && me.socket !== socket) me.socket.disconnect(true);
        me.socket = socket;
        me.left = false;
        socket.join(room.id);
        socket.on('sync', (...args) =>
        {
            if (typeof args[args.length - 1] === 'function') args.pop();
            socket.to(room.id).emit('event_sync', ...args);
            if (num(args[0], -1) === SYNC_ACK_RESULT)
            {
                me.acked = true;
                if (Array.from(room.players.values()).every((x) => x.acked))
                {
                    setTimeout(() => { for (const id of room.players.keys()) clearPlayer(room, id); }, 200);
                }
            }
        });
        socket.on('disconnect', () =>
        {
            if (me.socket !== socket) return;
            me.socket = null;
            if (!room.cleared) socket.to(room.id).emit('event_disconnect');
            // gone from the battle until it connects again (BattleNet reconnects within its time-out)
            clearPlayer(room, uid);
        });
    });
}

// 0 offline, 1 online, 2 in a battle.
function status(uid, online)
{
    if (!online) return 0;
    return roomOf(uid) ? 2 : 1;
}

module.exports = { attach, onGameDisconnect, status };
