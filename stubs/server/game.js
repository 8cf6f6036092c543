// The game server stand-in's state (in memory) and its answers to the requests the game emits
// (GameNet.Request*): each handler takes the connection and the request's arguments and returns
// [error, body], body in the shape of the request's Net* class. Times are ms since the Unix epoch.
'use strict';

const crypto = require('crypto');
const T = require('./tables');

const env = process.env;
const num = (v, d) => { const n = Number(v); return Number.isFinite(n) ? n : (d === undefined ? 0 : d); };
const envNum = (name, d) => num(env[name], d);
const now = () => Date.now();
const newKey = () => crypto.randomBytes(8).toString('hex');
const MODES = 5; // MusicMode EASY, NORMAL, HARD, EXTREME, ANOTHER
const ANOTHER = 4;

// Error codes the callers tell apart (0 is success everywhere).
const E = { FAIL: 1, TAKEN_NAME: 2, NO_ACCOUNT: 1, UNKNOWN: 99 };

const START = {
    gold: envNum('START_GOLD', 1000), crystal: envNum('START_CRYSTAL', 100), diamond: envNum('START_DIAMOND', 10),
    refine: envNum('START_REFINE', 3), star: envNum('START_STAR', 0), bp: envNum('START_BP', 0), stamp: envNum('START_STAMP', 0),
    coupons: (env.START_COUPONS || '3,3,3,3,0').split(',').map((s) => num(s)),
};

// Redeem codes: REDEEM_CODES as JSON {"CODE-ONE": {"gold": 1000, "coupons": [1,1,1,1,0]}, ...}.
const REDEEM = env.REDEEM_CODES ? JSON.parse(env.REDEEM_CODES) : {
    'GOLD-1000': { gold: 1000 },
    'GIFT-2024': { crystal: 50, refine: 2, coupons: [1, 1, 1, 1, 0] },
};

// Timed shop offers: SHOP_EVENTS as JSON [{"eventid": 1, "type": 1, "productid": "gold_1000", "price": 5,
// "items": {"gold": 2000}, "limit": 1, "forever": true, "start": -1, "end": 24}, ...], start and end in hours from the
// server's start; type 1 is a first-purchase offer, limit 0 is no limit.
const SHOP_EVENTS = (env.SHOP_EVENTS ? JSON.parse(env.SHOP_EVENTS) : [
    { eventid: 1, type: 1, productid: 'gold_1000', price: 5, items: { gold: 2000 }, limit: 1, forever: true },
    { eventid: 2, type: 0, productid: 'stone_heal', price: 1000, items: { stones: [10001] }, start: -1, end: 24 },
    { eventid: 3, type: 0, productid: 'coupon_pack', price: 40, items: { easy: 5, normal: 5, hard: 5, extreme: 2 }, start: -1, end: 24 },
    { eventid: 4, type: 0, productid: 'coupon_easy_5', price: 5, items: { easy: 5 }, start: -48, end: -24 },
]).map((e) => Object.assign({ type: 0, limit: 0, forever: false }, e,
    { start: now() + num(e.start) * 3600000, end: now() + num(e.end) * 3600000 }));

const S = {
    accounts: new Map(),  // uid -> account
    links: new Map(),     // "FB:id" -> uid
    nextUid: 1,
    plays: new Map(),     // playkey -> { uid, mode, ... }
    replays: new Map(),   // "uid-musicid-noteid" -> Buffer
    likes: new Map(),     // musicid -> count
    festival: null,
};

// Set by server.js: pushes to connected players.
const hub = {
    send: (uid, event, ...args) => {},
    broadcast: (event, ...args) => {},
    status: (uid) => 0,
};

//------------------------------------------------------------------------------ accounts

function linkKey(code, id) { return code + ':' + id; }

function findByLink(code, id)
{
    const uid = S.links.get(linkKey(code, id));
    return uid ? S.accounts.get(uid) : null;
}

function nameTaken(name, exceptUid)
{
    const n = String(name).toLowerCase();
    for (const a of S.accounts.values()) if (a.uid !== exceptUid && a.name.toLowerCase() === n) return true;
    return false;
}

function createAccount(p, uuid)
{
    const link = p.link || {};
    const code = link.linkcode || 'NO';
    const id = link.linkid || p.uuid || uuid;
    const acc = {
        uid: S.nextUid++, name: String(p.name), nation: p.nation || 'US', image: p.image || '', joindate: now(),
        links: {}, lastUuid: p.uuid || uuid, logouttime: now(),
        sp: 0, bp: START.bp, gold: START.gold, crystal: START.crystal, diamond: START.diamond, refine: START.refine,
        stamp: START.stamp, stampstone: 0, arena: -1, starEarned: 0, starSpent: -START.star, coupons: START.coupons.slice(),
        stones: [], stoneSeq: 1, likes: new Set(), option: '', changename: false, changenation: false,
        message: { text: '', option: 0 }, daily: { order: 0, recvtime: 0 }, redeemed: new Set(), redeemFails: 0,
        redeemremain: 0, payloads: [], eventBuys: {}, records: new Map(), playcount: 0,
        campaign: { level: 1, stages: new Map() }, missions: new Map(),
        battle: { win: 0, lose: 0, draw: 0, winning: 0, maxwinning: 0, maxbp: START.bp, goldDay: '', goldCount: 0 },
        matchLogs: [], following: new Set(), newFollowers: [], stampFrom: new Set(), stampSent: new Map(), fest: null,
    };
    acc.links[code] = { id: id, data: link.linkdata || '' };
    S.links.set(linkKey(code, id), acc.uid);
    const starter = env.START_STONES ? env.START_STONES.split(',').map((s) => num(s)) : T.stoneIds().slice(0, 3);
    for (const sid of starter) addStoneFromTable(acc, sid);
    S.accounts.set(acc.uid, acc);
    updateArena(acc);
    return acc;
}

function summary(a)
{
    return { uid: a.uid, name: a.name, nation: a.nation, sp: a.sp, bp: a.bp, image: a.image };
}

function star(acc) { return acc.starEarned - acc.starSpent; }

function dayStart(t) { const d = new Date(t); d.setHours(0, 0, 0, 0); return d.getTime(); }

function loginProfile(acc)
{
    const suspend = env.SUSPEND === 'refund' || env.SUSPEND === 'hack';
    return {
        uid: acc.uid, name: acc.name, nation: acc.nation, image: acc.image, sp: acc.sp, bp: acc.bp,
        crystal: acc.crystal, gold: acc.gold, diamond: acc.diamond, refine: acc.refine, stamp: acc.stamp,
        stampstone: acc.stampstone, arena: acc.arena, star: star(acc), coupons: acc.coupons, stones: acc.stones,
        links: Object.keys(acc.links).map((c) => [c, acc.links[c].id, acc.links[c].data]),
        likemusic: Array.from(acc.likes), option: acc.option, changename: acc.changename, changenation: acc.changenation,
        dailyreward: dailyState(acc), starterpacks: [], redeemremain: acc.redeemremain, payloads: [].concat(...acc.payloads),
        status: { suspend: suspend, reason: { refund: env.SUSPEND === 'refund' ? 1 : 0, hack: env.SUSPEND === 'hack' ? 1 : 0 } },
    };
}

// The login push body: LoginData. acc null gives the body of "no account yet".
function loginBody(acc, uuid, playkey)
{
    const rewards = T.dailyRewards();
    const last = rewards[rewards.length - 1];
    const body = {
        version: { app: env.APP_VERSION || '0.0.0', asset: envNum('ASSET_VERSION', 1), festival: festival() ? festival().order : 0 },
        devicechange: false, servertime: now(), newcomers: { followers: [], senders: [] }, profile: null,
        lastreward: { stone: last ? last.stone : 0, refine: last ? last.refine : 0 }, resettime: dayStart(now()) + 86400000,
        festival: festivalData(acc), playkey: '',
    };
    if (acc)
    {
        body.devicechange = !!uuid && !!acc.lastUuid && acc.lastUuid !== uuid;
        acc.lastUuid = uuid || acc.lastUuid;
        body.profile = loginProfile(acc);
        body.newcomers = { followers: acc.newFollowers.splice(0), senders: Array.from(acc.stampFrom) };
        const play = playkey && S.plays.get(playkey);
        body.playkey = play && play.uid === acc.uid ? playkey : '';
    }
    return body;
}

//------------------------------------------------------------------------------ stones

function newStone(acc, data)
{
    const stone = [acc.stoneSeq++].concat(data);
    acc.stones.push(stone);
    return stone;
}

function addStoneFromTable(acc, id)
{
    const data = T.stoneData(id);
    return data ? newStone(acc, data) : null;
}

function findStone(acc, uid) { return acc.stones.find((s) => s[0] === num(uid)); }

function stoneAttrs(stone)
{
    const attrs = [];
    let i = 2;
    while (i + 2 < stone.length) { attrs.push(stone.slice(i, i + 3)); i += 3; }
    return { attrs: attrs, count: i < stone.length ? stone[i] : null };
}

function setStoneAttrs(stone, attrs, count)
{
    const head = stone.slice(0, 2);
    stone.length = 0;
    stone.push(...head, ...[].concat(...attrs));
    if (count !== null) stone.push(count);
}

//------------------------------------------------------------------------------ records and rankings

function recordKey(m, n) { return m + '-' + n; }

function clears(acc, mode)
{
    let c = 0;
    for (const r of acc.records.values()) if (r.noteid === mode && r.rank > 1) c++;
    return c;
}

function medals(r)
{
    if (r.noteid === ANOTHER) return 0;
    return (r.rank > 1 ? 1 : 0) + (r.rank >= 5 ? 1 : 0) + (r.rank >= 6 ? 1 : 0) + (r.rank >= 7 ? 1 : 0) + (r.allcombo ? 1 : 0);
}

function updateArena(acc)
{
    let arena = -1;
    for (let m = 0; m < 4; m++)
    {
        if (clears(acc, m) >= T.arena(m).needClearCount) arena = m;
        else break;
    }
    acc.arena = Math.max(acc.arena, arena);
}

// Entries [uid, value] best first (ties: lower uid first).
function ranked(list) { return list.sort((a, b) => (b[1] - a[1]) || (a[0] - b[0])); }

function musicRanking(musicid, noteid)
{
    const list = [];
    for (const a of S.accounts.values())
    {
        const r = a.records.get(recordKey(musicid, noteid));
        if (r && r.score > 0) list.push([a.uid, r.score]);
    }
    return ranked(list);
}

function rankOf(list, uid) { const i = list.findIndex((e) => e[0] === uid); return i < 0 ? null : i; }

// The page [start, end] (0-based, inclusive) as the flat [uid, value, uid, value, ...] the lists read.
function page(list, p)
{
    let start = p && p.start !== undefined ? num(p.start) : num(p && p.rankingStart, 1) - 1;
    let end = p && p.end !== undefined ? num(p.end) : num(p && p.rankingEnd, start + 20) - 1;
    start = Math.max(0, start);
    return [].concat(...list.slice(start, end + 1).map((e) => [String(e[0]), String(e[1])]));
}

function accountsWhere(f) { return Array.from(S.accounts.values()).filter(f); }

//------------------------------------------------------------------------------ daily reward

function dailyState(acc)
{
    if (acc.daily.recvtime < dayStart(now())) return { order: 0, recvtime: acc.daily.recvtime };
    return { order: acc.daily.order, recvtime: acc.daily.recvtime };
}

//------------------------------------------------------------------------------ festival

function festival()
{
    if (S.festival !== null) return S.festival || null;
    const kind = env.FESTIVAL;
    if (kind !== 'survival' && kind !== 'concours') { S.festival = false; return null; }
    const day = 86400000;
    const t = now();
    const state = env.FESTIVAL_STATE || 'playing';
    const contest = kind === 'survival' ? 1 : 2;
    // Concours: six songs a day, one stage per song; survival: a run of stages over three days.
    const days = kind === 'survival' ? 3 : T.common('ID_FESTIVAL_CONCOUR_STAGE');
    const count = kind === 'survival' ? T.common('ID_FESTIVAL_SURVIVAL_STAGE') : days * 6;
    let start = t - 3600000, end = start + days * day, nextStart = end + day;
    if (state === 'coming') { start = 0; end = 0; nextStart = t + 3600000; }
    if (state === 'ended') { end = t - 3600000; start = end - days * day; nextStart = t + day; }
    if (state === 'playing' && env.FESTIVAL_END_MS) { end = t + envNum('FESTIVAL_END_MS'); start = end - days * day; nextStart = end + day; }
    const songs = T.notes().filter((n) => n.noteid < ANOTHER && n.musicid > 0);
    const stages = [];
    for (let i = 0; i < count && songs.length; i++)
    {
        const n = songs[i % songs.length];
        stages.push([i + 1, n.musicid, n.noteid, 0, 0, 0, 0]);
    }
    const stoneIds = T.stoneIds();
    const another = T.notes().find((n) => n.noteid === ANOTHER && n.musicid > 0) || songs[0] || { musicid: 1 };
    S.festival = {
        order: 1, contest: contest, cycle: day, stages: stages,
        cur: { valid: state !== 'coming', start: start, end: end },
        next: { valid: true, start: nextStart, end: nextStart + days * day },
        quest: [[1, 1, 5], [2, 1, 5], [3, 1, 5], [4, 1, 5]],
        reward: [[1, 1, 0, 300], [2, 3, 0, 200], [3, 10, 0, 100], [4, 1000, 0, 50]],
        rewardstone: stoneIds.length ? [[0].concat(T.stoneData(stoneIds[0]))] : [],
        shop: [[1, 5, 0, 0, 1, 0, 0, 0], [2, 10, 0, 0, 0, 1, 0, 0], [3, 30, another.musicid, 0, 0, 0, 0, 0]]
            .concat(stoneIds.length ? [[4, 20, 0, stoneIds[0], 0, 0, 0, 0]] : []),
    };
    return S.festival;
}

function festDay(f) { return f.cur.valid ? Math.floor((now() - f.cur.start) / f.cycle) + 1 : 0; }

function festUser(acc, f)
{
    if (!acc.fest) acc.fest = { stages: new Map(), life: 3, day: 0, quest: new Map(), rewardTaken: false };
    const day = festDay(f);
    if (acc.fest.day !== day) { acc.fest.day = day; acc.fest.quest = new Map(); }
    return acc.fest;
}

function questList(acc, f)
{
    const u = festUser(acc, f);
    return { day: u.day, missions: f.quest.map((q) => [q[0]].concat(u.quest.get(q[0]) || [0, 0])) };
}

function festivalData(acc)
{
    const f = festival();
    if (!f) return { order: 0, valid: false, contest: 0, cycle: 86400000, start: 0, end: 0, next: { valid: false, contest: 0, start: 0, end: 0 }, user: null };
    const data = {
        order: f.order, valid: f.cur.valid, contest: f.contest, cycle: f.cycle, start: f.cur.start, end: f.cur.end,
        next: { valid: f.next.valid, contest: f.contest, start: f.next.start, end: f.next.end }, user: null,
    };
    if (acc) data.user = { reward: festReward(acc, f), quest: questList(acc, f) };
    return data;
}

function festStage(acc, f, id) { const u = festUser(acc, f); if (!u.stages.has(id)) u.stages.set(id, { score: 0, status: 0, played: 0, passed: 0 }); return u.stages.get(id); }

function stageAverage(id)
{
    let sum = 0, n = 0;
    for (const a of S.accounts.values())
    {
        const s = a.fest && a.fest.stages.get(id);
        if (s && s.played > 0) { sum += s.score; n++; }
    }
    return n ? Math.floor(sum / n) : 0;
}

// Festival ranking entries [uid, value]: concours the summed best scores, survival also the cleared
// stages in the high 32 bits (values kept as BigInt).
function festivalRanking(f)
{
    const list = [];
    for (const a of S.accounts.values())
    {
        if (!a.fest || a.fest.stages.size === 0) continue;
        let score = 0, cleared = 0;
        for (const s of a.fest.stages.values()) { score += s.score; if (s.status === 2) cleared++; }
        const value = f.contest === 1 ? (BigInt(cleared) << 32n) + BigInt(score) : BigInt(score);
        list.push([a.uid, value, cleared, score]);
    }
    return list.sort((x, y) => (x[1] === y[1] ? x[0] - y[0] : (y[1] > x[1] ? 1 : -1)));
}

function festReward(acc, f)
{
    const rank = rankOf(festivalRanking(f), acc.uid);
    let id = 0;
    if (rank !== null)
    {
        const tier = f.reward.find((r) => rank + 1 <= r[1]);
        if (tier) id = tier[0];
    }
    return { id: id, taken: !!(acc.fest && acc.fest.rewardTaken) };
}

//------------------------------------------------------------------------------ handlers

function play(acc, data)
{
    const key = newKey();
    S.plays.set(key, Object.assign({ uid: acc.uid }, data));
    return key;
}

function takePlay(acc, playkey, mode)
{
    const p = S.plays.get(playkey);
    if (!p || p.uid !== acc.uid || p.mode !== mode) return null;
    S.plays.delete(playkey);
    return p;
}

function userRow(a)
{
    return Object.assign(summary(a), { logouttime: a.logouttime, status: hub.status(a.uid) });
}

function giveGoods(acc, g, reply)
{
    if (g.crystal > 0) acc.crystal += g.crystal;
    if (g.gold > 0) acc.gold += g.gold;
    if (g.diamond > 0) acc.diamond += g.diamond;
    if (g.refine > 0) acc.refine += g.refine;
    const coupons = Array.isArray(g.coupons) ? g.coupons : [g.easy, g.normal, g.hard, g.extreme];
    if (coupons.some((c) => c > 0))
    {
        coupons.forEach((c, i) => { if (i < MODES) acc.coupons[i] += num(c); });
        reply.coupons = acc.coupons;
    }
    if (Array.isArray(g.stones) && g.stones.length)
    {
        reply.stones = g.stones.map((id) => addStoneFromTable(acc, num(id))).filter((s) => s);
    }
}

const H = {};

// --- account and links

H.createUser = (c, p) =>
{
    if (c.acc) return [E.FAIL];
    if (!p || !p.name) return [E.FAIL];
    if (nameTaken(p.name)) return [E.TAKEN_NAME];
    const link = p.link || {};
    if (findByLink(link.linkcode || 'NO', link.linkid || p.uuid || c.uuid)) return [E.FAIL];
    c.created = createAccount(p, c.uuid);
    return [0, {}];
};

H.addLink = (c, p) =>
{
    const other = findByLink(p.linkcode, p.linkid);
    if (other && other.uid !== c.acc.uid) return [E.FAIL];
    const old = c.acc.links[p.linkcode];
    if (old) S.links.delete(linkKey(p.linkcode, old.id));
    c.acc.links[p.linkcode] = { id: p.linkid, data: p.linkdata || '' };
    S.links.set(linkKey(p.linkcode, p.linkid), c.acc.uid);
    return [0, {}];
};

H.setLink = (c, p) =>
{
    const link = c.acc.links[p.linkcode];
    if (!link || link.id !== p.linkid) return [E.FAIL];
    link.data = p.linkdata || '';
    return [0, {}];
};

H.getUserByLink = (c, p) =>
{
    const a = findByLink(p.linkcode, p.linkid);
    return a ? [0, summary(a)] : [E.NO_ACCOUNT];
};

H.findUserByLink = (c, p) =>
{
    const users = [];
    for (const id of (p.linkids || []))
    {
        const a = findByLink(p.linkcode, id);
        if (a) users.push({ uid: a.uid, linkid: id });
    }
    return [0, { users: users }];
};

H.logout = () => [0, {}];

// --- profile

H.getUserByUID = (c, p) => [0, { users: (p.uids || []).map((u) => S.accounts.get(num(u))).filter((a) => a).map(summary) }];

H.getProfile = (c, p) =>
{
    const a = S.accounts.get(num(p.uid));
    if (!a) return [E.FAIL];
    const ranks = new Array(9).fill(0);
    for (const r of a.records.values()) if (r.rank < 9) ranks[r.rank]++;
    const b = a.battle;
    return [0, {
        name: a.name, nation: a.nation, image: a.image, message: a.message, joindate: a.joindate,
        followers: accountsWhere((x) => x.following.has(a.uid)).length,
        single: { sp: a.sp, playcount: a.playcount, ranks: ranks },
        battle: { bp: a.bp, arena: a.arena, maxwinning: b.maxwinning, maxbp: b.maxbp, record: { win: b.win, lose: b.lose, draw: b.draw } },
    }];
};

H.setProfile = (c, p) =>
{
    const acc = c.acc;
    switch (p.profile)
    {
        case 'name':
            if (acc.changename) return [E.FAIL];
            if (!p.value || nameTaken(p.value, acc.uid)) return [E.TAKEN_NAME];
            acc.name = String(p.value);
            acc.changename = true;
            break;
        case 'nation':
            if (acc.changenation || !p.value || String(p.value) === acc.nation) return [E.FAIL];
            acc.nation = String(p.value);
            acc.changenation = true;
            break;
        case 'image': acc.image = String(p.value || ''); break;
        case 'message': acc.message = { text: String((p.value && p.value.text) || ''), option: num(p.value && p.value.option) }; break;
        default: return [E.FAIL];
    }
    return [0, { changename: acc.changename, changenation: acc.changenation }];
};

H.setOption = (c, p) => { c.acc.option = String(p.option || ''); return [0, {}]; };

// --- single play, records, likes, rankings

H.playSingle = (c, p) =>
{
    const acc = c.acc;
    const musicid = num(p.musicid), noteid = num(p.noteid);
    if (!acc.records.has(recordKey(musicid, noteid)) && !(noteid < ANOTHER && T.isFreeMusic(musicid))) return [E.FAIL];
    const rankers = [];
    if (p.ranker)
    {
        const list = musicRanking(musicid, noteid);
        for (let i = 0; i < list.length && rankers.length < 3; i++)
        {
            const a = S.accounts.get(list[i][0]);
            if (a.uid !== acc.uid && S.replays.has(recordKey(a.uid, musicid) + '-' + noteid)) rankers.push([String(i), String(a.uid), a.name, a.image]);
        }
    }
    return [0, { playkey: play(acc, { mode: 'single', musicid: musicid, noteid: noteid }), rankers: rankers }];
};

H.saveSingle = (c, p, replay) =>
{
    const acc = c.acc;
    const pl = takePlay(acc, p && p.playkey, 'single');
    if (!pl) return [E.FAIL];
    const res = p.result || {};
    const key = recordKey(pl.musicid, pl.noteid);
    acc.playcount++;
    let ranking = null;
    if (num(res.finish) === 1)
    {
        const score = num(res.score), rank = num(res.rank), allcombo = num(res.miss) === 0 && rank > 1;
        const r = acc.records.get(key) || { musicid: pl.musicid, noteid: pl.noteid, rank: 0, score: 0, allcombo: false };
        const before = medals(r);
        const best = r.score;
        r.score = Math.max(r.score, score);
        r.rank = Math.max(r.rank, rank);
        r.allcombo = r.allcombo || allcombo;
        acc.records.set(key, r);
        acc.starEarned += medals(r) - before;
        acc.sp += Math.floor(score / 1000);
        updateArena(acc);
        if (replay && replay.length && score >= best) S.replays.set(acc.uid + '-' + pl.musicid + '-' + pl.noteid, replay);
        ranking = rankOf(musicRanking(pl.musicid, pl.noteid), acc.uid);
        if (score > best && ranking !== null && ranking < 3)
        {
            hub.broadcast('event_newMusicRanking', { musicid: pl.musicid, noteid: pl.noteid, uid: acc.uid, name: acc.name, nation: acc.nation, score: r.score, ranking: ranking });
        }
    }
    return [0, { ranking: ranking, star: star(acc), arena: acc.arena, sp: acc.sp }];
};

H.getRecordAll = (c) => [0, { records: Array.from(c.acc.records.values()).map((r) => [r.musicid, r.noteid, r.rank, r.score, r.allcombo ? 1 : 0]) }];

H.unlockMusic = (c, p) =>
{
    const acc = c.acc;
    const cost = T.common('ID_MUSIC_UNLOCK_COST');
    const list = ((p && p.music) || []).filter((m) => !acc.records.has(recordKey(num(m.musicid), num(m.noteid))));
    const need = new Array(MODES).fill(0);
    for (const m of list) need[num(m.noteid)] += cost;
    if (need.some((n, i) => n > acc.coupons[i])) return [E.FAIL];
    need.forEach((n, i) => { acc.coupons[i] -= n; });
    for (const m of list) acc.records.set(recordKey(num(m.musicid), num(m.noteid)), { musicid: num(m.musicid), noteid: num(m.noteid), rank: 0, score: 0, allcombo: false });
    return [0, { coupons: acc.coupons }];
};

H.setLikeMusic = (c, p) =>
{
    const id = num(p.musicid);
    const had = c.acc.likes.has(id);
    if (p.like && !had) { c.acc.likes.add(id); S.likes.set(id, (S.likes.get(id) || 0) + 1); }
    if (!p.like && had) { c.acc.likes.delete(id); S.likes.set(id, Math.max(0, (S.likes.get(id) || 0) - 1)); }
    return [0, { count: S.likes.get(id) || 0 }];
};

H.getLikeMusic = (c, p) =>
{
    const list = ranked(Array.from(S.likes.entries()).filter((e) => e[1] > 0));
    const flat = page(list, p);
    const music = [];
    for (let i = 0; i < flat.length; i += 2) music.push({ musicid: num(flat[i]), count: num(flat[i + 1]) });
    return [0, { music: music }];
};

H.getMusicTop3 = (c, p) =>
{
    const noteid = num(p.noteid);
    const songs = new Set();
    for (const a of S.accounts.values()) for (const r of a.records.values()) if (r.noteid === noteid && r.score > 0) songs.add(r.musicid);
    const users = Array.from(songs).map((m) => musicRanking(m, noteid).slice(0, 3).map((e) =>
    {
        const a = S.accounts.get(e[0]);
        return [String(m), String(e[1]), String(a.uid), a.name, a.nation];
    }));
    return [0, { users: users }];
};

H.getMusicRanking = (c, p) => [0, { users: page(musicRanking(num(p.musicid), num(p.noteid)), p) }];

function pointRanking(acc, field, region)
{
    const list = ranked(accountsWhere((a) => num(region) !== 1 || a.nation === acc.nation).map((a) => [a.uid, a[field]]));
    return list;
}

H.getSingleRanking = (c, p) => { const l = pointRanking(c.acc, 'sp', p.region); return [0, { ranking: rankOf(l, c.acc.uid), users: page(l, p) }]; };
H.getBattleRanking = (c, p) => { const l = pointRanking(c.acc, 'bp', p.region); return [0, { ranking: rankOf(l, c.acc.uid), users: page(l, p) }]; };

H.getNationRanking = (c) =>
{
    const nation = {};
    const me = [0, 0, 0];
    const charts = new Set();
    for (const a of S.accounts.values()) for (const r of a.records.values()) if (r.score > 0) charts.add(recordKey(r.musicid, r.noteid));
    for (const k of charts)
    {
        const [m, n] = k.split('-').map(Number);
        musicRanking(m, n).slice(0, 3).forEach((e, i) =>
        {
            const a = S.accounts.get(e[0]);
            (nation[a.nation] = nation[a.nation] || [0, 0, 0])[i]++;
            if (a.uid === c.acc.uid) me[i]++;
        });
    }
    return [0, { nation: nation, me: me }];
};

// --- campaign

function campaignMode(musicid, level)
{
    const n = T.notes().find((x) => x.musicid === musicid && x.level === level && x.noteid < ANOTHER);
    return n ? n.noteid : 0;
}

H.getCampaignAll = (c) =>
{
    const cp = c.acc.campaign;
    return [0, { stages: Array.from(cp.stages.entries()).map((e) => [e[0]].concat(Array.from(e[1]))), level: cp.level }];
};

H.playCampaign = (c, p) =>
{
    if (num(p.level) > c.acc.campaign.level) return [E.FAIL];
    return [0, { playkey: play(c.acc, { mode: 'campaign', level: num(p.level), musicid: num(p.musicid) }) }];
};

H.saveCampaign = (c, p) =>
{
    const acc = c.acc;
    const pl = takePlay(acc, p && p.playkey, 'campaign');
    if (!pl) return [E.FAIL];
    if (p.result && num(p.result.finish) === 1)
    {
        const cp = acc.campaign;
        if (!cp.stages.has(pl.level)) cp.stages.set(pl.level, new Set());
        const set = cp.stages.get(pl.level);
        if (!set.has(pl.musicid))
        {
            set.add(pl.musicid);
            const mode = campaignMode(pl.musicid, pl.level);
            acc.coupons[mode] += T.common(['ID_CAMPAIGN_REWARD_EASY', 'ID_CAMPAIGN_REWARD_NORMAL', 'ID_CAMPAIGN_REWARD_HARD', 'ID_CAMPAIGN_REWARD_EXTREME'][mode]);
        }
        if (pl.level === cp.level && set.size >= T.campaignClearCount(pl.level)) cp.level++;
    }
    return [0, { level: acc.campaign.level, coupons: acc.coupons }];
};

// --- mission: per chapter [stage, status] (status 0 locked, 1 open, 2 cleared)

H.getMissionAll = (c) => [0, { mission: Array.from(c.acc.missions.entries()).map((e) => [e[0], e[1][0], e[1][1]]) }];

H.unlockMission = (c, p) =>
{
    const acc = c.acc;
    const m = T.mission(num(p.chapter), num(p.stage));
    if (star(acc) < m.starCost) return [E.FAIL];
    acc.starSpent += m.starCost;
    acc.missions.set(num(p.chapter), [num(p.stage), 1]);
    return [0, { star: star(acc) }];
};

H.playMission = (c, p) => [0, { playkey: play(c.acc, { mode: 'mission', chapter: num(p.chapter), stage: num(p.stage) }) }];

H.saveMission = (c, p) =>
{
    const acc = c.acc;
    const pl = takePlay(acc, p && p.playkey, 'mission');
    if (!pl) return [E.FAIL];
    const reply = { stone: null, gold: acc.gold, refine: acc.refine, musicid: -1 };
    const cur = acc.missions.get(pl.chapter) || [1, 0];
    const cleared = cur[0] > pl.stage || (cur[0] === pl.stage && cur[1] === 2);
    if (p.result && num(p.result.finish) === 1 && !cleared)
    {
        acc.missions.set(pl.chapter, [pl.stage, 2]);
        const m = T.mission(pl.chapter, pl.stage);
        if (m.gold > 0) acc.gold += m.gold;
        else if (m.refine > 0) acc.refine += m.refine;
        else if (m.stone > 0) reply.stone = addStoneFromTable(acc, m.stone);
        else if (m.musicid > 0)
        {
            acc.records.set(recordKey(m.musicid, ANOTHER), { musicid: m.musicid, noteid: ANOTHER, rank: 0, score: 0, allcombo: false });
            reply.musicid = m.musicid;
        }
        reply.gold = acc.gold;
        reply.refine = acc.refine;
    }
    return [0, reply];
};

// --- battle records (matching and the battle rooms are in battle.js)

function remainGold(acc)
{
    const today = new Date().toDateString();
    if (acc.battle.goldDay !== today) { acc.battle.goldDay = today; acc.battle.goldCount = 0; }
    return Math.max(0, T.common('ID_ARENA_REWARD_MAX_COUNT') - acc.battle.goldCount);
}

H.enterMatch = (c) =>
{
    const b = c.acc.battle;
    return [0, { ranking: rankOf(pointRanking(c.acc, 'bp', 0), c.acc.uid), record: { win: b.win, lose: b.lose, draw: b.draw, winning: b.winning }, remaingold: remainGold(c.acc) }];
};

H.saveMatch = (c, p) =>
{
    const acc = c.acc;
    const pl = takePlay(acc, p && p.playkey, 'battle');
    if (!pl) return [E.FAIL];
    const res = p.result || {};
    const user = res.user || {};
    const win = num(res.winpoint);
    const b = acc.battle;
    const arena = T.arena(pl.noteid);
    let bonus = 0;
    if (win === 2)
    {
        b.win++; b.winning++;
        b.maxwinning = Math.max(b.maxwinning, b.winning);
        bonus = b.winning >= 3 ? Math.floor(arena.rewardBP / 2) : 0;
        acc.bp += arena.rewardBP + bonus;
        if (remainGold(acc) > 0) { acc.gold += arena.rewardGold; b.goldCount++; }
    }
    else if (win === 1) { b.draw++; b.winning = 0; }
    else { b.lose++; b.winning = 0; acc.bp = Math.max(0, acc.bp - Math.floor(arena.rewardBP / 2)); }
    b.maxbp = Math.max(b.maxbp, acc.bp);
    const other = pl.other || {};
    acc.matchLogs.unshift({
        result: [pl.musicid, pl.noteid, now(), acc.bp, bonus, win, num(res.finish), num(res.score)],
        me: { profile: [String(acc.sp), String(acc.bp)], stones: pl.stones || [] },
        user: { profile: [String(other.uid || 0), other.name || '', other.nation || '', other.image || '', String(other.sp || 0), String(other.bp || 0)], result: [num(user.finish), num(user.score)], stones: other.stoneslot || [] },
    });
    acc.matchLogs.length = Math.min(acc.matchLogs.length, 30);
    return [0, {
        ranking: rankOf(pointRanking(acc, 'bp', 0), acc.uid), bp: acc.bp, reward: { gold: acc.gold, winningbonus: bonus },
        record: { win: b.win, lose: b.lose, draw: b.draw, winning: b.winning }, remaingold: remainGold(acc),
    }];
};

H.getMatchLog = (c, p) =>
{
    const start = Math.max(0, num(p && p.start));
    const end = p && p.end !== undefined ? num(p.end) : start + 29;
    return [0, { logs: c.acc.matchLogs.slice(start, end + 1) }];
};

// --- social

H.following = (c, p) =>
{
    const acc = c.acc, uid = num(p.uid);
    const target = S.accounts.get(uid);
    if (!target || uid === acc.uid || acc.following.has(uid) || acc.following.size >= T.common('ID_COMMUNITY_FOLLOWING_MAX')) return [E.FAIL];
    acc.following.add(uid);
    if (!target.newFollowers.includes(acc.uid)) target.newFollowers.push(acc.uid);
    hub.send(uid, 'event_addFollower', { uid: acc.uid });
    return [0, {}];
};

H.unfollowing = (c, p) =>
{
    const uid = num(p.uid);
    if (!c.acc.following.delete(uid)) return [E.FAIL];
    const target = S.accounts.get(uid);
    if (target) target.newFollowers = target.newFollowers.filter((u) => u !== c.acc.uid);
    hub.send(uid, 'event_removeFollower', { uid: c.acc.uid });
    return [0, {}];
};

H.getFollowingAll = (c) => [0, { users: Array.from(c.acc.following) }];

H.getFollowers = (c, p) =>
{
    const list = accountsWhere((a) => a.following.has(c.acc.uid));
    const start = Math.max(0, num(p && p.start));
    const end = p && p.end !== undefined ? num(p.end) : start + 49;
    return [0, { users: list.slice(start, end + 1).map(userRow) }];
};

H.getFollowing = (c, p) => [0, { users: (p.uids || []).map((u) => S.accounts.get(num(u))).filter((a) => a).map(userRow) }];

H.findUserByName = (c, p) =>
{
    const n = String(p.name || '').toLowerCase();
    const list = accountsWhere((a) => a.uid !== c.acc.uid && a.name.toLowerCase() === n);
    return [0, { users: list.slice(num(p.start), num(p.end, 19) + 1).map((a) => ({ uid: a.uid, sp: a.sp, nation: a.nation, image: a.image, bp: a.bp })) }];
};

H.getFriends = (c, p) =>
{
    const acc = c.acc;
    const interval = T.common('ID_COMMUNITY_STAMP_INTERVAL') * 1000;
    const users = (p.uids || []).map((u) => S.accounts.get(num(u))).filter((a) => a).map((a) =>
    {
        const fb = a.links.FB ? a.links.FB.id : '';
        const sent = acc.stampSent.get(fb) || 0;
        return Object.assign(summary(a), { received: acc.stampFrom.has(a.uid), status: hub.status(a.uid), remaintime: sent ? sent + interval : 0 });
    });
    return [0, { users: users }];
};

H.sendStamp = (c, p) =>
{
    const acc = c.acc;
    const friend = findByLink('FB', p.fuid);
    const interval = T.common('ID_COMMUNITY_STAMP_INTERVAL') * 1000;
    if (!friend || friend.uid === acc.uid || now() < (acc.stampSent.get(p.fuid) || 0) + interval) return [E.FAIL];
    acc.stampSent.set(p.fuid, now());
    friend.stampFrom.add(acc.uid);
    hub.send(friend.uid, 'event_stamp', { uid: acc.uid });
    return [0, {}];
};

H.getStamp = (c, p) =>
{
    if (!c.acc.stampFrom.delete(num(p.uid))) return [E.FAIL];
    c.acc.stamp++;
    return [0, { stamp: c.acc.stamp }];
};

H.changeStamp = (c, p) =>
{
    const acc = c.acc;
    const prod = T.stampProduct(num(p.productid));
    if (!prod || acc.stamp < prod.stamp || acc.stampstone !== prod.needStone) return [E.FAIL];
    acc.stamp -= prod.stamp;
    let stone = null;
    if (prod.stone > 0)
    {
        stone = newStone(acc, [prod.stone]);
        acc.stampstone = prod.id;   // as the client takes it: with a stone only
    }
    else acc.refine += prod.refine;
    return [0, { stone: stone, stampstone: acc.stampstone, refine: acc.refine, stamp: acc.stamp }];
};

// --- chat

H.joinChat = (c, p) => { c.channel = String((p && p.channel) || ''); return [0, { messages: [] }]; };
H.leaveChat = (c) => { c.channel = null; return [0, {}]; };
H.chat = (c, p) =>
{
    hub.broadcast('event_chat', { message: [String(now()), String(c.acc.uid), c.acc.name, String(p.message || ''), String(p.channel || '')] });
    return [0, {}];
};
H.whisper = (c, p) =>
{
    if (!S.accounts.has(num(p.uid))) return [E.FAIL];
    hub.send(num(p.uid), 'event_whisper', { uid: c.acc.uid, name: c.acc.name, message: String(p.message || '') });
    return [0, {}];
};

// --- stones

H.removeStone = (c, p) =>
{
    const acc = c.acc;
    const i = acc.stones.findIndex((s) => s[0] === num(p.stoneid));
    if (i < 0) return [E.FAIL];
    acc.stones.splice(i, 1);
    acc.refine += 1;
    return [0, { refine: acc.refine }];
};

H.refineStone = (c, p) =>
{
    const acc = c.acc;
    const stone = findStone(acc, p.stoneid);
    if (!stone) return [E.FAIL];
    const { attrs, count } = stoneAttrs(stone);
    // AttributeTable: 0 attribute, 1 primary attributes it goes on ("0": all), 3 least, 4-10 most by the skill's grade
    const skill = (T.rows('SkillTable') || []).find((r) => num(r[0]) === stone[1]) || [0, 0, 1];
    const free = (T.rows('AttributeTable') || []).filter((r) => (r[1] === '0' || r[1].split(',').map(num).includes(num(skill[1]))) &&
        !attrs.some((x) => x[0] === num(r[0])));
    if (count !== null || attrs.length >= 4 || free.length === 0) return [E.FAIL];
    if (acc.refine > 0) acc.refine--;
    else if (acc.gold >= T.common('ID_STONE_REFINE_COST')) acc.gold -= T.common('ID_STONE_REFINE_COST');
    else return [E.FAIL];
    const row = free[crypto.randomInt(free.length)];
    const least = num(row[3]), most = num(skill[2]) <= 7 ? num(row[3 + num(skill[2])]) : least;
    attrs.push([num(row[0]), least + crypto.randomInt(most - least + 1), 0]);
    setStoneAttrs(stone, attrs, null);
    return [0, { refine: acc.refine, gold: acc.gold, stone: stone }];
};

H.resetStone = (c, p) =>
{
    const stone = findStone(c.acc, p.stoneid);
    if (!stone) return [E.FAIL];
    const { attrs, count } = stoneAttrs(stone);
    setStoneAttrs(stone, attrs.filter((a) => a[2] === 1), count);
    return [0, { stone: stone }];
};

H.consumeStone = (c, p) =>
{
    const acc = c.acc;
    const stone = findStone(acc, p.stoneid);
    if (!stone) return [E.FAIL];
    const { attrs, count } = stoneAttrs(stone);
    if (count === null) return [E.FAIL];
    if (count <= 1) acc.stones.splice(acc.stones.indexOf(stone), 1);
    else setStoneAttrs(stone, attrs, count - 1);
    return [0, { count: count - 1 }];
};

H.createStone = (c, p) =>
{
    const sub = (p.subskill || []).map((v) => num(v));
    const data = [num(p.mainskill)];
    for (let i = 0; i + 1 < sub.length; i += 2) data.push(sub[i], sub[i + 1], 0);
    if (num(p.count) > 0) data.push(num(p.count));
    return [0, { stone: newStone(c.acc, data) }];
};

// --- shop

H.getShopEvent = (c) => [0, { events: SHOP_EVENTS.map((e) => Object.assign({}, e, { purchasecount: c.acc.eventBuys[e.eventid] || 0 })) }];

// The offer eventid of the product, if it is on now and under its limit for this account.
function shopEvent(acc, productid, eventid)
{
    const e = SHOP_EVENTS.find((x) => x.eventid === num(eventid) && x.productid === productid);
    if (!e || (!e.forever && (now() < e.start || now() >= e.end))) return null;
    return e.limit && (acc.eventBuys[e.eventid] || 0) >= e.limit ? null : e;
}

H.purchase = (c, p) =>
{
    const acc = c.acc;
    const item = T.shopItem(p.productid);
    if (!item) return [E.FAIL];
    const ev = num(p.eventid) ? shopEvent(acc, item.productid, p.eventid) : null;
    if (num(p.eventid) && !ev) return [E.FAIL];
    const price = ev ? ev.price : item.price;
    if (item.payment === 'CRYSTAL') { if (acc.crystal < price) return [E.FAIL]; acc.crystal -= price; }
    else if (item.payment === 'GOLD') { if (acc.gold < price) return [E.FAIL]; acc.gold -= price; }
    else return [E.FAIL];
    if (ev) acc.eventBuys[ev.eventid] = (acc.eventBuys[ev.eventid] || 0) + 1;
    const reply = {};
    giveGoods(acc, ev ? ev.items : item.goods, reply);
    return [0, Object.assign(reply, { crystal: acc.crystal, gold: acc.gold, diamond: acc.diamond, stamp: acc.stamp })];
};

H.purchasePrepare = (c, p) =>
{
    if (!T.shopItem(p.productid)) return [E.FAIL];
    const ev = num(p.eventid) ? shopEvent(c.acc, p.productid, p.eventid) : null;
    if (num(p.eventid) && !ev) return [E.FAIL];
    const payload = newKey();
    const entry = [p.productid, payload, p.store || 'google'];
    entry.event = ev;   // kept beside the entry: the login profile sends the entries' three values
    c.acc.payloads.push(entry);
    return [0, { payload: payload }];
};

H.purchaseCancel = (c, p) => { c.acc.payloads = c.acc.payloads.filter((x) => x[1] !== p.payload); return [0, {}]; };

H.purchaseComplete = (c, p) =>
{
    const acc = c.acc;
    const entry = acc.payloads.find((x) => x[1] === p.payload);
    const item = entry && T.shopItem(entry[0]);
    if (!item) return [E.FAIL];
    acc.payloads = acc.payloads.filter((x) => x !== entry);
    if (entry.event) acc.eventBuys[entry.event.eventid] = (acc.eventBuys[entry.event.eventid] || 0) + 1;
    const reply = {};
    giveGoods(acc, entry.event ? entry.event.items : item.goods, reply);
    return [0, Object.assign(reply, { crystal: acc.crystal, gold: acc.gold, diamond: acc.diamond, stamp: acc.stamp })];
};

// --- daily reward

H.getDailyReward = (c) =>
{
    const rewards = T.dailyRewards();
    const last = rewards[rewards.length - 1];
    return [0, { dailyreward: dailyState(c.acc), resettime: dayStart(now()) + 86400000, lastreward: { stone: last.stone, refine: last.refine } }];
};

H.setDailyReward = (c) =>
{
    const acc = c.acc;
    const rewards = T.dailyRewards();
    const state = dailyState(acc);
    const next = rewards.find((r) => r.order === state.order + 1);
    if (!next) return [E.FAIL];
    const from = state.order === 0 ? dayStart(now()) : state.recvtime;
    if (now() < from + next.interval * 60000) return [E.FAIL];
    acc.daily = { order: next.order, recvtime: now() };
    acc.gold += next.gold;
    acc.refine += next.refine;
    acc.diamond += next.diamond;
    const stone = next.stone > 0 ? addStoneFromTable(acc, next.stone) : null;
    return [0, { dailyreward: acc.daily, gold: acc.gold, refine: acc.refine, stone: stone, diamond: acc.diamond, resettime: dayStart(now()) + 86400000 }];
};

// --- redeem codes: result 0 given, 1 already used, 2 unknown (five misses lock the input for an hour)

H.setRedeemCode = (c, p) =>
{
    const acc = c.acc;
    const code = String(p.code || '').toUpperCase();
    const gift = REDEEM[code];
    if (now() < acc.redeemremain || !gift)
    {
        if (now() >= acc.redeemremain && ++acc.redeemFails >= 5) { acc.redeemFails = 0; acc.redeemremain = now() + 3600000; }
        return [0, { result: 2, items: null, redeemremain: acc.redeemremain }];
    }
    if (acc.redeemed.has(code)) return [0, { result: 1, items: null, redeemremain: acc.redeemremain }];
    acc.redeemed.add(code);
    const reply = {};
    giveGoods(acc, gift, reply);
    const items = { crystal: acc.crystal, gold: acc.gold, refine: acc.refine, diamond: acc.diamond, coupons: reply.coupons || null };
    return [0, { result: 0, items: items, redeemremain: acc.redeemremain }];
};

// --- festival

function withFestival(fn)
{
    return (c, p) => { const f = festival(); return f && f.cur.valid ? fn(c, p || {}, f) : [E.FAIL]; };
}

H.getFestivalTable = (c) =>
{
    const f = festival();
    if (!f) return [E.FAIL];
    return [0, { table: { quest: f.quest, reward: f.reward, rewardstone: f.rewardstone, shop: f.shop } }];
};

H.getFestivalReward = withFestival((c, p, f) => [0, festReward(c.acc, f)]);

H.setFestivalReward = withFestival((c, p, f) =>
{
    const acc = c.acc;
    const r = festReward(acc, f);
    if (r.taken || r.id === 0 || now() < f.cur.end) return [E.FAIL];
    festUser(acc, f).rewardTaken = true;
    const tier = f.reward.find((x) => x[0] === r.id);
    acc.crystal += tier[3];
    const data = f.rewardstone[r.id - 1];
    const stone = data ? newStone(acc, data.slice(1)) : null;
    return [0, { diamond: acc.diamond, crystal: acc.crystal, stone: stone }];
});

H.addFestivalQuest = withFestival((c, p, f) =>
{
    const u = festUser(c.acc, f);
    const q = f.quest.find((x) => x[0] === num(p.mission));
    if (!q) return [E.FAIL];
    // [count, rewards waiting]: reaching the goal leaves one reward to take.
    const cur = u.quest.get(q[0]) || [0, 0];
    if (cur[0] < q[1]) u.quest.set(q[0], [cur[0] + 1, cur[1] + (cur[0] + 1 === q[1] ? 1 : 0)]);
    return [0, { quest: questList(c.acc, f) }];
});

H.setFestivalQuestReward = withFestival((c, p, f) =>
{
    const u = festUser(c.acc, f);
    const q = f.quest.find((x) => x[0] === num(p.mission));
    const cur = q && u.quest.get(q[0]);
    if (!cur || cur[1] <= 0) return [E.FAIL];
    u.quest.set(q[0], [cur[0], 0]);
    c.acc.diamond += q[2] * cur[1];
    return [0, { diamond: c.acc.diamond, quest: questList(c.acc, f) }];
});

H.purchaseFestival = withFestival((c, p, f) =>
{
    const acc = c.acc;
    const item = f.shop.find((x) => x[0] === num(p.product));
    if (!item || acc.diamond < item[1]) return [E.FAIL];
    acc.diamond -= item[1];
    const reply = { diamond: 0, musicid: 0, noteid: 0, stone: null, coupons: null };
    if (item[2] > 0)
    {
        acc.records.set(recordKey(item[2], ANOTHER), { musicid: item[2], noteid: ANOTHER, rank: 0, score: 0, allcombo: false });
        reply.musicid = item[2];
        reply.noteid = ANOTHER;
    }
    if (item[3] > 0) reply.stone = addStoneFromTable(acc, item[3]);
    if (item.slice(4, 8).some((n) => n > 0))
    {
        item.slice(4, 8).forEach((n, i) => { acc.coupons[i] += n; });
        reply.coupons = acc.coupons;
    }
    reply.diamond = acc.diamond;
    return [0, reply];
});

H.getContest = withFestival((c, p, f) =>
{
    const stages = f.stages.map((s) => { const u = festStage(c.acc, f, s[0]); return s.concat([u.score, u.status, u.played, u.passed, stageAverage(s[0])]); });
    return [0, { stages: stages, life: festUser(c.acc, f).life }];
});

H.getContestUpdate = withFestival((c, p, f) =>
{
    const stages = f.stages.map((s) => { const u = festStage(c.acc, f, s[0]); return [s[0], u.score, u.status, u.played, u.passed, stageAverage(s[0])]; });
    return [0, { stages: stages }];
});

H.getContestStageTop3 = withFestival((c, p, f) =>
{
    const id = num(p.stage);
    const list = ranked(accountsWhere((a) => a.fest && a.fest.stages.has(id) && a.fest.stages.get(id).played > 0).map((a) => [a.uid, a.fest.stages.get(id).score]));
    return [0, { top3: list.slice(0, 3).map((e) => Object.assign({ score: e[1] }, summary(S.accounts.get(e[0])))) }];
});

H.playContest = withFestival((c, p, f) =>
{
    const acc = c.acc;
    const id = num(p.stage);
    if (!f.stages.some((s) => s[0] === id) || now() >= f.cur.end) return [E.FAIL];
    const st = festStage(acc, f, id);
    if (st.played > 0)
    {
        const cost = T.common('ID_FESTIVAL_RETRY_COST');
        if (acc.gold < cost) return [E.FAIL];
        acc.gold -= cost;
    }
    // A started play counts as failed until its result (the song completed) is saved: a failed play leaves
    // the play scene without saveContest.
    st.played++;
    if (st.status !== 2) st.status = 1;
    return [0, { playkey: play(acc, { mode: 'contest', stage: id }), gold: acc.gold }];
});

H.saveContest = withFestival((c, p, f) =>
{
    const pl = takePlay(c.acc, p.playkey, 'contest');
    if (!pl) return [E.FAIL];
    const st = festStage(c.acc, f, pl.stage);
    const res = p.result || {};
    if (num(res.finish) === 1) { st.passed++; st.status = 2; }
    st.score = Math.max(st.score, num(res.score));
    return [0, {}];
});

H.setSurvivalLife = withFestival((c, p, f) =>
{
    const u = festUser(c.acc, f);
    const failed = Array.from(u.stages.entries()).find((e) => e[1].status === 1);
    if (u.life <= 0 || !failed) return [E.FAIL];
    u.life--;
    failed[1].status = 0;
    return [0, { life: u.life, stageid: failed[0] }];
});

H.getFestivalRanking = (c, p) =>
{
    const f = festival();
    if (!f) return [E.FAIL];
    const list = festivalRanking(f);
    const mine = list.find((e) => e[0] === c.acc.uid);
    return [0, { ranking: rankOf(list, c.acc.uid), stage: mine ? mine[2] : 0, score: mine ? mine[3] : 0, users: page(list, p || {}) }];
};

module.exports = { S, E, H, hub, findByLink, loginBody, summary, play, takePlay, festival, num };
