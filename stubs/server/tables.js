// The game's tables as the server stand-in reads them: the same CSV files the table bundle is built
// from (found by name anywhere under TABLES_DIR, default the repo's assets/), in the column layout of
// each table class's Save. A table that is not there falls back to the small defaults below.
'use strict';

const fs = require('fs');
const path = require('path');

const TABLES_DIR = process.env.TABLES_DIR || path.join(__dirname, '../../assets');

// Rows of a CSV text as NGUI's ByteReader.ReadCSV reads them: comma separated, "..." quotes with ""
// for a quote (a quoted field may span lines). Blank lines are skipped.
function parseCsv(text)
{
    const rows = [];
    let row = [];
    let field = '';
    let quoted = false;
    for (let i = 0; i < text.length; i++)
    {
        const c = text[i];
        if (quoted)
        {
            if (c === '"')
            {
                if (text[i + 1] === '"') { field += '"'; i++; }
                else quoted = false;
            }
            else field += c;
        }
        else if (c === '"') quoted = true;
        else if (c === ',') { row.push(field); field = ''; }
        else if (c === '\n' || c === '\r')
        {
            if (c === '\r' && text[i + 1] === '\n') i++;
            row.push(field);
            if (row.length > 1 || row[0] !== '') rows.push(row);
            row = [];
            field = '';
        }
        else field += c;
    }
    row.push(field);
    if (row.length > 1 || row[0] !== '') rows.push(row);
    return rows;
}

function findFile(dir, fileName, depth)
{
    let entries;
    try { entries = fs.readdirSync(dir, { withFileTypes: true }); }
    catch (e) { return null; }
    for (const e of entries)
    {
        if (e.isFile() && e.name === fileName) return path.join(dir, e.name);
    }
    if (depth <= 0) return null;
    for (const e of entries)
    {
        if (e.isDirectory() && e.name !== 'node_modules' && !e.name.startsWith('.'))
        {
            const found = findFile(path.join(dir, e.name), fileName, depth - 1);
            if (found) return found;
        }
    }
    return null;
}

const s_cache = new Map();

// Data rows of <name>.csv (the header row dropped), or null when there is no such file.
function rows(name)
{
    if (!s_cache.has(name))
    {
        const file = findFile(TABLES_DIR, name + '.csv', 4);
        let data = null;
        if (file)
        {
            data = parseCsv(fs.readFileSync(file, 'utf8').replace(/^\uFEFF/, '')).slice(1);
        }
        s_cache.set(name, data);
    }
    return s_cache.get(name);
}

const int = (v) => parseInt(v, 10) || 0;

const COMMON_DEFAULTS = {
    ID_CAMPAIGN_REWARD_EASY: 1, ID_CAMPAIGN_REWARD_NORMAL: 1, ID_CAMPAIGN_REWARD_HARD: 1,
    ID_CAMPAIGN_REWARD_EXTREME: 1, ID_MUSIC_UNLOCK_COST: 1, ID_STONE_REFINE_COST: 1,
    ID_FESTIVAL_RETRY_COST: 100, ID_ARENA_REWARD_MAX_COUNT: 10, ID_COMMUNITY_FOLLOWING_MAX: 100,
    ID_COMMUNITY_STAMP_INTERVAL: 3600, ID_FESTIVAL_CONCOUR_STAGE: 6, ID_FESTIVAL_SURVIVAL_STAGE: 10,
};

// CommonTable: rows of [KEY, value].
function common(key)
{
    const data = rows('CommonTable');
    if (data)
    {
        const row = data.find((r) => r[0] === key);
        if (row) return int(row[1]);
    }
    return COMMON_DEFAULTS[key];
}

// MusicTable: 0 id, 6 price, 10 saved (1), 12 free (1). Without it: MUSIC_IDS, every song free.
function musics()
{
    const data = rows('MusicTable');
    if (data) return data.filter((r) => int(r[10]) === 1).map((r) => ({ id: int(r[0]), free: int(r[12]) === 1 }));
    return (process.env.MUSIC_IDS || '1,2,3').split(',').map((s) => ({ id: int(s), free: true }));
}

function isFreeMusic(musicid)
{
    const m = musics().find((x) => x.id === musicid);
    return !rows('MusicTable') || (m !== undefined && m.free);
}

// NoteTable: 0 musicid, 1 noteid, 2 level. Without it every song has every chart at level 1.
function notes()
{
    const data = rows('NoteTable');
    if (data) return data.map((r) => ({ musicid: int(r[0]), noteid: int(r[1]), level: int(r[2]) }));
    const list = [];
    for (const m of musics()) for (let n = 0; n < 4; n++) list.push({ musicid: m.id, noteid: n, level: n + 1 });
    return list;
}

// Song ids (the tutorial, id 0, left out) that have a chart of this difficulty.
function musicsWithNote(noteid)
{
    return notes().filter((n) => n.noteid === noteid && n.musicid > 0).map((n) => n.musicid);
}

// ShopTable: 0 productid, 1 item type, 2 payment (CASH, CRYSTAL, GOLD), 3 price, 4 goods (JSON).
function shopItem(productid)
{
    const data = rows('ShopTable') || [];
    const r = data.find((x) => x[0] === productid);
    if (!r) return null;
    let goods = {};
    try { goods = JSON.parse(r[4]); } catch (e) { goods = {}; }
    return { productid: r[0], type: r[1], payment: r[2], price: int(r[3]), goods: goods };
}

// StoneTable: 0 id, 1 skill, then four (attribute, value, fixed) triples, 14 item count. A stone as the
// client reads it: [uid, skill, attribute, value, fixed, ..., count].
function stoneData(id)
{
    const data = rows('StoneTable');
    const r = data && data.find((x) => int(x[0]) === id);
    if (!r) return null;
    const stone = [int(r[1])];
    for (let i = 2; i < 14; i += 3)
    {
        if (int(r[i]) > 0) stone.push(int(r[i]), int(r[i + 1]), int(r[i + 2]));
    }
    if (int(r[14]) > 0) stone.push(int(r[14]));
    return stone;
}

function stoneIds()
{
    return (rows('StoneTable') || []).map((r) => int(r[0]));
}

// SkillTable: 0 id. Without it the skills of the stone table, or 1.
function skillIds()
{
    const data = rows('SkillTable');
    if (data && data.length) return data.map((r) => int(r[0]));
    const fromStones = (rows('StoneTable') || []).map((r) => int(r[1]));
    return fromStones.length ? fromStones : [1];
}

// StampTable: 0 id, 1 stamps needed, 2 stone id, 3 refine, 4 stone needed.
function stampProduct(id)
{
    const r = (rows('StampTable') || []).find((x) => int(x[0]) === id);
    return r ? { id: id, stamp: int(r[1]), stone: int(r[2]), refine: int(r[3]), needStone: int(r[4]) } : null;
}

// DailyRewardTable: 0 order, 1 gold, 2 refine, 3 stone id, 4 diamond, 5 minutes to wait.
function dailyRewards()
{
    const data = rows('DailyRewardTable');
    if (data && data.length)
    {
        return data.map((r) => ({ order: int(r[0]), gold: int(r[1]), refine: int(r[2]), stone: int(r[3]), diamond: int(r[4]), interval: int(r[5]) }))
            .sort((a, b) => a.order - b.order);
    }
    return [1, 2, 3, 4, 5].map((o) => ({ order: o, gold: 100 * o, refine: o === 5 ? 1 : 0, stone: 0, diamond: 0, interval: o === 1 ? 0 : 30 }));
}

// ArenaTable: 0 mode, 1 clears needed, 2 gold reward, 3 battle point reward.
function arena(mode)
{
    const r = (rows('ArenaTable') || []).find((x) => int(x[0]) === mode);
    if (r) return { needClearCount: int(r[1]), rewardGold: int(r[2]), rewardBP: int(r[3]) };
    return { needClearCount: mode === 0 ? 0 : 3, rewardGold: 100, rewardBP: 20 };
}

// CampaignTable: 0 level, 1 songs to clear for the next level.
function campaignClearCount(level)
{
    const r = (rows('CampaignTable') || []).find((x) => int(x[0]) === level);
    return r ? int(r[1]) : 3;
}

// MissionTable: 0 chapter, 1 stage, 2 star cost, 3 gold, 4 stone id, 5 refine, 6 song (hidden chart).
function mission(chapter, stage)
{
    const r = (rows('MissionTable') || []).find((x) => int(x[0]) === chapter && int(x[1]) === stage);
    if (!r) return { starCost: 0, gold: 100, stone: 0, refine: 0, musicid: 0, known: false };
    return { starCost: int(r[2]), gold: int(r[3]), stone: int(r[4]), refine: int(r[5]), musicid: int(r[6]), known: true };
}

module.exports = {
    rows, common, musics, isFreeMusic, notes, musicsWithNote, shopItem, stoneData, stoneIds, skillIds,
    stampProduct, dailyRewards, arena, campaignClearCount, mission, TABLES_DIR,
};
