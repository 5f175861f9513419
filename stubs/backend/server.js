// Stand-in for the web API and the livemap service that the server resources talk to; the real
// ones can't be had here. One process on 127.0.0.1:5000 (where `set api_local true` points):
//  - the web API under /api/ (plain `http`), answering JSON shaped like the C# models, with data
//    held in memory and seeded from seed.json beside this file (never written back);
//  - the livemap service: socket.io namespace /livemap on path /socket/.
// Every request and livemap message prints one line on stdout.
'use strict';

const http = require('http');
const fs = require('fs');
const path = require('path');
const { Server } = require('socket.io');

const HOST = '127.0.0.1';
const PORT = Number(process.env.PORT) || 5000;

const db = JSON.parse(fs.readFileSync(path.join(__dirname, 'seed.json'), 'utf8'));
db.patrolLogs = [];
db.patrolLogEvents = [];

// Fields the seed may leave out, so every answer has the model's full shape.
const DEFAULTS = {
  characters: { LastUsedAt: null, DeletedAt: null, DeceasedAt: null, IsDeleted: false, TwotterUsername: null },
  licenses: { RevokedAt: null, SuspendedAt: null, DeletedAt: null },
  vehicles: { StolenAt: null, DeletedAt: null, Registrations: [] },
  bankAccounts: { DeletedAt: null },
  properties: { DeletedAt: null },
  ownerships: { DeletedAt: null },
};
for (const [table, fields] of Object.entries(DEFAULTS)) {
  for (const row of db[table]) {
    for (const [name, value] of Object.entries(fields)) if (!(name in row)) row[name] = Array.isArray(value) ? [] : value;
  }
}

// ---------- helpers ----------

class HttpError extends Error {
  constructor(status, message) { super(message); this.status = status; }
}
const fail = (status, message) => { throw new HttpError(status, message); };

const now = () => new Date().toISOString();
const addYears = (years) => { const d = new Date(); d.setUTCFullYear(d.getUTCFullYear() + years); return d.toISOString(); };
const money = (n) => Math.round(n * 100) / 100;

function nextId(table, key) {
  return db[table].reduce((max, row) => Math.max(max, row[key]), 0) + 1;
}

// Body fields are matched case-insensitively: the C# sends both camelCase and PascalCase.
function field(body, name) {
  const key = Object.keys(body).find((k) => k.toLowerCase() === name.toLowerCase());
  return key === undefined ? undefined : body[key];
}
const has = (body, name) => field(body, name) !== undefined;

function text(body, name, required = true) {
  const value = field(body, name);
  if (value === undefined || value === null || String(value).trim() === '') {
    if (required) fail(400, `${name} is required`);
    return undefined;
  }
  return String(value).trim();
}

function number(value, name) {
  // The C# formats numbers with the current culture, so accept a decimal comma too.
  const n = Number(String(value).replace(',', '.'));
  if (value === undefined || value === null || value === '' || !Number.isFinite(n)) fail(400, `${name} must be a number`);
  return n;
}

function id(value, name) {
  if (!/^-?\d+$/.test(String(value))) fail(400, `${name} must be a whole number`);
  return Number(value);
}

// A date as Newtonsoft reads it; null clears it; a bare yyyy-MM-dd becomes midnight.
function date(value, name) {
  if (value === null) return null;
  const s = String(value);
  if (/^\d{4}-\d{2}-\d{2}$/.test(s)) return `${s}T00:00:00`;
  if (Number.isNaN(Date.parse(s))) fail(400, `${name} must be a date`);
  return s;
}

// Plates are compared without case and surrounding spaces (the game pads them).
const plateKey = (plate) => String(plate).trim().toUpperCase();

// ---------- lookups ----------

const live = (row) => row && !row.DeletedAt;
const findDepartment = (depId) => db.departments.find((d) => d.DepartmentId === depId);
const findCharacter = (charId) => db.characters.find((c) => c.CharacterId === charId && live(c));
const findUser = (userId) => db.users.find((u) => u.UserId === userId);
const findServer = (name) => db.servers.find((s) => s.ServiceName.toLowerCase() === String(name).toLowerCase());
const coordinate = (coordId) => db.coordinates.find((c) => c.PropertyCoordinateId === coordId) || null;
const liveVehicle = (v) => live(v) && !!findCharacter(v.CharacterId);

function mustCharacter(charId) {
  return findCharacter(charId) || fail(404, `no character ${charId}`);
}

function plateTaken(plate, exceptVehicleId) {
  return db.vehicles.some((v) => liveVehicle(v) && v.VehicleId !== exceptVehicleId && plateKey(v.LicensePlate) === plateKey(plate));
}

// ---------- answers in the shape of the C# models ----------

function userOut(u) {
  const { Steam, Discord, ...user } = u;
  return {
    ...user,
    Roles: db.roles.filter((r) => r.UserId === u.UserId)
      .map((r) => ({ ...r, RoleGroup: db.roleGroups.find((g) => g.RoleGroupId === r.RoleGroupId) || null })),
    Characters: null,
    UserDepartments: db.userDepartments.filter((ud) => ud.UserId === u.UserId).map((ud) => ({
      ...ud,
      Department: findDepartment(ud.DepartmentId) || null,
      Rank: db.ranks.find((r) => r.RankId === ud.RankId) || null,
    })),
  };
}

// A character without its collections, as nested in ownerships and vehicles.
function characterBase(c) {
  return { ...c, Department: findDepartment(c.DepartmentId) || null };
}

function characterOut(c) {
  const mine = (row) => live(row) && row.CharacterId === c.CharacterId;
  return {
    ...characterBase(c),
    Reports: [],
    Vehicles: db.vehicles.filter(mine).map((v) => ({ ...v })),
    Licenses: db.licenses.filter(mine),
    BankAccounts: db.bankAccounts.filter(mine),
    Properties: db.ownerships.filter(mine).map((o) => ownershipOut(o, false)),
  };
}

function vehicleOut(v) {
  return { ...v, Character: characterBase(db.characters.find((c) => c.CharacterId === v.CharacterId)) };
}

function propertyOut(p) {
  return {
    ...p,
    Coordinate: coordinate(p.InteriorCoordinateId),
    PropertyType: db.propertyTypes.find((t) => t.PropertyTypeId === p.PropertyTypeId) || null,
  };
}

function ownershipOut(o, withCharacter = true) {
  const character = db.characters.find((c) => c.CharacterId === o.CharacterId);
  return {
    ...o,
    Property: propertyOut(db.properties.find((p) => p.PropertyId === o.PropertyId)),
    Character: withCharacter && character ? characterBase(character) : null,
  };
}

function durationOf(startIso, endIso) {
  const seconds = Math.max(0, Math.round((Date.parse(endIso) - Date.parse(startIso)) / 1000));
  const pad = (n) => String(n).padStart(2, '0');
  const days = Math.floor(seconds / 86400);
  const hms = `${pad(Math.floor(seconds / 3600) % 24)}:${pad(Math.floor(seconds / 60) % 60)}:${pad(seconds % 60)}`;
  return { Duration: days ? `${days}.${hms}` : hms, DurationSeconds: seconds };
}

function patrolLogOut(log) {
  return { ...log, Events: db.patrolLogEvents.filter((e) => e.PatrolLogId === log.PatrolLogId) };
}

// ---------- routes: [method, path under /api/, handler(params, body, query) -> [status, answer, note]] ----------

const routes = [
  ['GET', 'users/getWhitelistStateByIdentifier', (p, body, query) => {
    // Identifiers come without their `steam:` / `discord:` prefix; strip one if it is there.
    const clean = (v) => String(v || '').replace(/^(steam|discord):/i, '').trim().toLowerCase();
    const steam = clean(query.get('steam'));
    const discord = clean(query.get('discord'));
    const user = db.users.find((u) => (steam && u.Steam.toLowerCase() === steam) || (discord && u.Discord.toLowerCase() === discord));
    if (!user) fail(404, 'no whitelisted user with these identifiers');
    return [200, userOut(user), `user ${user.UserId} ${user.Name}`];
  }],

  ['GET', 'character/getUserCharacters/:userId', (p) => {
    const userId = id(p.userId, 'userId');
    if (!findUser(userId)) fail(404, `no user ${userId}`);
    return [200, db.characters.filter((c) => c.UserId === userId && live(c)).map(characterOut)];
  }],

  ['POST', 'character/create', (p, body) => {
    const userId = id(field(body, 'UserId'), 'UserId');
    const departmentId = id(field(body, 'DepartmentId'), 'DepartmentId');
    if (!findUser(userId)) fail(400, `no user ${userId}`);
    if (!db.userDepartments.some((ud) => ud.UserId === userId && ud.DepartmentId === departmentId)) {
      fail(400, `user ${userId} is not in department ${departmentId}`);
    }
    const startingMoney = has(body, 'BankAccount') ? number(field(body, 'BankAccount'), 'BankAccount') : 0;
    if (startingMoney < 0) fail(400, 'BankAccount must not be negative');
    const character = {
      CharacterId: nextId('characters', 'CharacterId'),
      UserId: userId,
      DepartmentId: departmentId,
      FirstName: text(body, 'FirstName'),
      LastName: text(body, 'LastName'),
      Gender: text(body, 'Gender'),
      DateOfBirth: date(text(body, 'DateOfBirth'), 'DateOfBirth'),
      CashOnHand: 0,
      CreatedAt: now(),
      ...DEFAULTS.characters,
    };
    db.characters.push(character);
    // The starting money opens the character's first bank account.
    db.bankAccounts.push({
      BankAccountId: nextId('bankAccounts', 'BankAccountId'), CharacterId: character.CharacterId,
      BankAccountName: 'Personal Account', BankAccountType: 'FLEECA', Balance: money(startingMoney), DeletedAt: null,
    });
    return [201, characterOut(character), `character ${character.CharacterId} ${character.FirstName} ${character.LastName}`];
  }],

  ['PUT', 'character/update/:id', (p, body) => {
    const character = mustCharacter(id(p.id, 'id'));
    if (has(body, 'DepartmentId')) {
      const departmentId = id(field(body, 'DepartmentId'), 'DepartmentId');
      if (!db.userDepartments.some((ud) => ud.UserId === character.UserId && ud.DepartmentId === departmentId)) {
        fail(400, `user ${character.UserId} is not in department ${departmentId}`);
      }
      character.DepartmentId = departmentId;
    }
    for (const name of ['FirstName', 'LastName', 'Gender']) {
      if (has(body, name)) character[name] = text(body, name);
    }
    if (has(body, 'DateOfBirth')) character.DateOfBirth = date(text(body, 'DateOfBirth'), 'DateOfBirth');
    if (has(body, 'LastActive')) character.LastUsedAt = date(field(body, 'LastActive'), 'LastActive');
    return [200, characterOut(character)];
  }],

  ['DELETE', 'character/delete/:id', (p) => {
    const character = mustCharacter(id(p.id, 'id'));
    character.DeletedAt = now();
    character.IsDeleted = true;
    return [200, characterBase(character)];
  }],

  ['POST', 'character/license', (p, body) => {
    const character = mustCharacter(id(field(body, 'id'), 'id'));
    const type = text(body, 'type').toUpperCase();
    const licenseId = nextId('licenses', 'LicenseId');
    const prefix = type === 'DRIVERS' ? 'DL' : type.slice(0, 2);
    const license = {
      LicenseId: licenseId, CharacterId: character.CharacterId, LicenseType: type,
      DisplayId: `${prefix}-${String(licenseId).padStart(6, '0')}`,
      IssuedAt: now(), ExpiresAt: addYears(4), CreatedAt: now(), ...DEFAULTS.licenses,
    };
    db.licenses.push(license);
    return [201, license, `license ${licenseId} ${type} for character ${character.CharacterId}`];
  }],

  ['PUT', 'character/license/:id', (p, body) => {
    const licenseId = id(p.id, 'id');
    const license = db.licenses.find((l) => l.LicenseId === licenseId && live(l)) || fail(404, `no license ${licenseId}`);
    for (const name of ['IssuedAt', 'ExpiresAt', 'RevokedAt', 'SuspendedAt']) {
      if (has(body, name)) license[name] = date(field(body, name), name);
    }
    return [200, license];
  }],

  ['GET', 'vehicle/getByPlate/:plate', (p) => {
    const vehicle = db.vehicles.find((v) => liveVehicle(v) && plateKey(v.LicensePlate) === plateKey(p.plate));
    if (!vehicle) fail(404, `no vehicle with plate ${p.plate}`);
    return [200, vehicleOut(vehicle)];
  }],

  ['POST', 'vehicle/register', (p, body) => {
    const character = mustCharacter(id(field(body, 'characterId'), 'characterId'));
    const plate = text(body, 'licensePlate');
    if (plateTaken(plate)) fail(409, `plate ${plate} is already registered`);
    const vehicleId = nextId('vehicles', 'VehicleId');
    const registrationId = db.vehicles.reduce((n, v) => n + v.Registrations.length, 0) + 1;
    const vehicle = {
      VehicleId: vehicleId, CharacterId: character.CharacterId, LicensePlate: plate,
      ModelName: text(body, 'modelName'), Color: text(body, 'color'),
      StolenAt: has(body, 'stolenAt') ? date(field(body, 'stolenAt'), 'stolenAt') : null,
      CreatedAt: now(), DeletedAt: null,
      Registrations: [{
        VehicleRegistrationId: registrationId, VehicleId: vehicleId, CharacterId: character.CharacterId,
        CreatedAt: now(), DeletedAt: null, RegisteredAt: now(), ExpiresAt: addYears(1),
      }],
    };
    db.vehicles.push(vehicle);
    return [201, vehicle, `vehicle ${vehicleId} ${plate} for character ${character.CharacterId}`];
  }],

  ['PUT', 'vehicle/update/:id', (p, body) => {
    const vehicleId = id(p.id, 'id');
    const vehicle = db.vehicles.find((v) => v.VehicleId === vehicleId && liveVehicle(v)) || fail(404, `no vehicle ${vehicleId}`);
    if (has(body, 'licensePlate')) {
      const plate = text(body, 'licensePlate');
      if (plateTaken(plate, vehicleId)) fail(409, `plate ${plate} is already registered`);
      vehicle.LicensePlate = plate;
    }
    if (has(body, 'modelName')) vehicle.ModelName = text(body, 'modelName');
    if (has(body, 'color')) vehicle.Color = text(body, 'color');
    if (has(body, 'stolenAt')) vehicle.StolenAt = date(field(body, 'stolenAt'), 'stolenAt');
    return [200, vehicle];
  }],

  ['DELETE', 'vehicle/delete/:id', (p) => {
    const vehicleId = id(p.id, 'id');
    const vehicle = db.vehicles.find((v) => v.VehicleId === vehicleId && liveVehicle(v)) || fail(404, `no vehicle ${vehicleId}`);
    vehicle.DeletedAt = now();
    return [200, vehicle];
  }],

  ['GET', 'economy/getCharactersAccounts/:characterId', (p) => {
    const character = mustCharacter(id(p.characterId, 'characterId'));
    return [200, db.bankAccounts.filter((a) => live(a) && a.CharacterId === character.CharacterId)];
  }],

  ['POST', 'economy/account/create', (p, body) => {
    const character = mustCharacter(id(field(body, 'characterId'), 'characterId'));
    const deposit = number(field(body, 'initialDeposit'), 'initialDeposit');
    if (deposit < 0) fail(400, 'initialDeposit must not be negative');
    // Checked against the stored cash, but not taken from it: the client changes cash itself.
    if (deposit > (character.CashOnHand || 0)) fail(400, 'not enough cash on hand for this deposit');
    const account = {
      BankAccountId: nextId('bankAccounts', 'BankAccountId'), CharacterId: character.CharacterId,
      BankAccountName: text(body, 'bankAccountName'), BankAccountType: text(body, 'bankLocation', false) || 'FLEECA',
      Balance: money(deposit), DeletedAt: null,
    };
    db.bankAccounts.push(account);
    return [201, account, `account ${account.BankAccountId} for character ${character.CharacterId}, balance ${account.Balance}`];
  }],

  ['PUT', 'economy/account/update/:id', (p, body) => {
    const account = mustAccount(p.id);
    // The client sends the new name as `amount`.
    account.BankAccountName = text(body, 'amount', false) || text(body, 'bankAccountName');
    return [200, account];
  }],

  ['DELETE', 'economy/account/delete/:id', (p) => {
    const account = mustAccount(p.id);
    account.DeletedAt = now();
    return [200, account];
  }],

  ['PUT', 'economy/account/modifyBalance/:id/:modifier', (p) => {
    const account = mustAccount(p.id);
    account.Balance = money(account.Balance + number(p.modifier, 'modifier'));
    return [200, account.Balance, `account ${account.BankAccountId} balance ${account.Balance}`];
  }],

  ['PUT', 'economy/cash/update/:characterId/:modifier', (p) => {
    const character = mustCharacter(id(p.characterId, 'characterId'));
    character.CashOnHand = money((character.CashOnHand || 0) + number(p.modifier, 'modifier'));
    return [200, character.CashOnHand, `character ${character.CharacterId} cash ${character.CashOnHand}`];
  }],

  ['GET', 'property/getAddresses', () => [200, db.addresses.map((a) => ({ ...a, Coordinate: coordinate(a.CoordinateId) }))]],

  ['GET', 'property/getProperties', () => [200, db.properties.filter(live).map(propertyOut)]],

  ['GET', 'property/ownerships/ownedBy/:characterId', (p) => {
    const character = mustCharacter(id(p.characterId, 'characterId'));
    return [200, db.ownerships.filter((o) => live(o) && o.CharacterId === character.CharacterId).map((o) => ownershipOut(o))];
  }],

  ['GET', 'property/ownerships/byAddress/:addressId', (p) => {
    const addressId = id(p.addressId, 'addressId');
    if (!db.addresses.some((a) => a.AddressId === addressId)) fail(404, `no address ${addressId}`);
    const atAddress = (o) => db.properties.some((pr) => pr.PropertyId === o.PropertyId && pr.AddressId === addressId);
    return [200, db.ownerships.filter((o) => live(o) && atAddress(o) && findCharacter(o.CharacterId)).map((o) => ownershipOut(o))];
  }],

  ['GET', 'property/ownerships/:id', (p) => [200, ownershipOut(mustOwnership(p.id))]],

  ['POST', 'property/ownership', (p, body) => {
    const propertyId = id(field(body, 'PropertyId'), 'PropertyId');
    const character = mustCharacter(id(field(body, 'CharacterId'), 'CharacterId'));
    if (!db.properties.some((pr) => pr.PropertyId === propertyId && live(pr))) fail(404, `no property ${propertyId}`);
    if (db.ownerships.some((o) => live(o) && o.PropertyId === propertyId && o.CharacterId === character.CharacterId)) {
      fail(409, `character ${character.CharacterId} already owns property ${propertyId}`);
    }
    const ownership = {
      CharacterPropertyId: nextId('ownerships', 'CharacterPropertyId'),
      PropertyId: propertyId, CharacterId: character.CharacterId, CreatedAt: now(), DeletedAt: null,
    };
    db.ownerships.push(ownership);
    return [201, ownershipOut(ownership), `ownership ${ownership.CharacterPropertyId}: character ${character.CharacterId} owns property ${propertyId}`];
  }],

  ['DELETE', 'property/ownership/:id', (p) => {
    const ownership = mustOwnership(p.id);
    ownership.DeletedAt = now();
    return [200, ownershipOut(ownership)];
  }],

  ['GET', 'servers/aop/:service', (p) => {
    const server = findServer(p.service) || fail(404, `no service ${p.service}`);
    return [200, server.AreaOfPatrol, server.AreaOfPatrol.Name];
  }],

  // Patrol logs: one open log per user and service; events mark which character was played when.
  ['GET', 'cad/patrol/logs/start/:userId/:service', (p) => {
    const { user, server } = patrolParties(p);
    const open = openLog(user, server);
    if (open) return [200, patrolLogOut(open), `patrol log ${open.PatrolLogId} already open`];
    // EndDate / EndedAt stay out of the answer until set: the models' DateTime can't be null.
    const log = { PatrolLogId: nextId('patrolLogs', 'PatrolLogId'), StartDate: now(), EndDate: undefined, Duration: null,
      DurationSeconds: 0, Type: server.IsDevServer ? 1 : 0, ServerId: server.ServerId, UserId: user.UserId };
    db.patrolLogs.push(log);
    return [200, patrolLogOut(log), `patrol log ${log.PatrolLogId} started for user ${user.UserId}`];
  }],

  ['GET', 'cad/patrol/logs/addEvent/:userId/:characterId/:service', (p) => {
    const { user, server } = patrolParties(p);
    const character = mustCharacter(id(p.characterId, 'characterId'));
    if (character.UserId !== user.UserId) fail(400, `character ${character.CharacterId} is not user ${user.UserId}'s`);
    const log = openLog(user, server) || fail(409, `user ${user.UserId} has no patrol log started`);
    const ended = closeEvent(log);
    const event = { PatrolLogEventId: nextId('patrolLogEvents', 'PatrolLogEventId'), StartedAt: now(), EndedAt: undefined,
      Duration: null, DurationSeconds: 0, CharacterId: character.CharacterId, PatrolLogId: log.PatrolLogId };
    db.patrolLogEvents.push(event);
    const endedNote = ended ? `, event ${ended.PatrolLogEventId} ended after ${ended.Duration}` : '';
    return [200, patrolLogOut(log), `patrol log ${log.PatrolLogId}: event ${event.PatrolLogEventId} character ${character.CharacterId}${endedNote}`];
  }],

  ['GET', 'cad/patrol/logs/end/:userId/:service', (p) => {
    const { user, server } = patrolParties(p);
    const log = openLog(user, server) || fail(409, `user ${user.UserId} has no patrol log started`);
    closeEvent(log);
    log.EndDate = now();
    Object.assign(log, durationOf(log.StartDate, log.EndDate));
    return [200, patrolLogOut(log), `patrol log ${log.PatrolLogId} ended after ${log.Duration}`];
  }],
];

function mustAccount(rawId) {
  const accountId = id(rawId, 'id');
  return db.bankAccounts.find((a) => a.BankAccountId === accountId && live(a)) || fail(404, `no open account ${accountId}`);
}

function mustOwnership(rawId) {
  const ownershipId = id(rawId, 'id');
  return db.ownerships.find((o) => o.CharacterPropertyId === ownershipId && live(o)) || fail(404, `no ownership ${ownershipId}`);
}

function patrolParties(p) {
  const userId = id(p.userId, 'userId');
  return {
    user: findUser(userId) || fail(404, `no user ${userId}`),
    server: findServer(p.service) || fail(404, `no service ${p.service}`),
  };
}

const openLog = (user, server) =>
  db.patrolLogs.find((l) => l.UserId === user.UserId && l.ServerId === server.ServerId && !l.EndDate);

function closeEvent(log) {
  const event = db.patrolLogEvents.find((e) => e.PatrolLogId === log.PatrolLogId && !e.EndedAt);
  if (event) {
    event.EndedAt = now();
    Object.assign(event, durationOf(event.StartedAt, event.EndedAt));
  }
  return event;
}

// ---------- HTTP ----------

function match(method, segments) {
  let pathMatched = false;
  for (const [routeMethod, pattern, handler] of routes) {
    const parts = pattern.split('/');
    if (parts.length !== segments.length) continue;
    const params = {};
    const ok = parts.every((part, i) => {
      if (part.startsWith(':')) { params[part.slice(1)] = segments[i]; return segments[i] !== ''; }
      return part.toLowerCase() === segments[i].toLowerCase();
    });
    if (!ok) continue;
    pathMatched = true;
    if (routeMethod === method) return { handler, params };
  }
  fail(pathMatched ? 405 : 404, pathMatched ? `${method} not allowed here` : 'no such route');
}

function readBody(req) {
  return new Promise((resolve, reject) => {
    let data = '';
    req.setEncoding('utf8');
    req.on('data', (chunk) => { data += chunk; });
    req.on('end', () => resolve(data));
    req.on('error', reject);
  });
}

async function handle(req, res) {
  const url = new URL(req.url, `http://${req.headers.host || HOST}`);
  let status = 500;
  let answer;
  let note = '';
  try {
    if (!url.pathname.startsWith('/api/')) fail(404, 'no such route');
    if (req.headers['x-seltaria-fivemkey'] !== db.apiKey) fail(401, 'missing or wrong X-SELTARIA-FIVEMKEY');
    const segments = url.pathname.slice('/api/'.length).split('/').map(decodeURIComponent);
    const { handler, params } = match(req.method, segments);
    const raw = await readBody(req);
    let body = {};
    if (raw.trim() !== '') {
      try { body = JSON.parse(raw); } catch { fail(400, 'body is not JSON'); }
      if (body === null || typeof body !== 'object') fail(400, 'body must be a JSON object');
    }
    [status, answer, note = ''] = handler(params, body, url.searchParams);
  } catch (e) {
    status = e instanceof HttpError ? e.status : e instanceof URIError ? 400 : 500;
    answer = { error: e.message };
    note = e.message;
    if (status === 500) console.error(e);
  }
  res.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8' });
  res.end(JSON.stringify(answer));
  console.log(`${req.method} ${url.pathname}${url.search} ${status}${note ? ` (${note})` : ''}`);
}

const server = http.createServer((req, res) => { handle(req, res); });

// ---------- livemap (socket.io) ----------

const io = new Server(server, { path: '/socket/', serveClient: false });
const livemapState = {}; // service name -> last update: { weather, hours, minutes, players }

function payload(data) {
  if (typeof data === 'string') {
    try { return JSON.parse(data); } catch { return {}; }
  }
  return data || {};
}

io.of('/livemap').on('connection', (socket) => {
  const { apiKey, serviceName } = socket.handshake.query;
  if (apiKey !== db.livemapKey || !findServer(serviceName || '')) {
    const reason = apiKey !== db.livemapKey ? 'Invalid API key' : `Unknown service ${serviceName}`;
    console.log(`livemap: refused ${socket.id} for service ${serviceName || '(none)'}: ${reason}`);
    socket.emit('unauthorized', reason);
    // Leave the client a moment to read the event before the server closes the socket.
    setTimeout(() => socket.disconnect(true), 1000);
    return;
  }
  const service = findServer(serviceName).ServiceName;
  console.log(`livemap: ${service} connected (${socket.id})`);

  socket.on('update', (data) => {
    const { weather, hours, minutes, players } = payload(data);
    const list = Array.isArray(players) ? players : Object.values(players || {});
    livemapState[service] = { weather, hours, minutes, players: list };
    const time = `${String(hours).padStart(2, '0')}:${String(minutes).padStart(2, '0')}`;
    const names = list.map((pl) => `${pl.serverId} ${pl.currentName || pl.userName || '?'}`).join(', ');
    console.log(`livemap: ${service} update: weather ${weather}, time ${time}, ${list.length} player(s)${names ? `: ${names}` : ''}`);
  });

  socket.on('drop players', (data) => {
    const dropped = payload(data).players || [];
    const state = livemapState[service] || { players: [] };
    const userIds = dropped.map((d) => Number(d.userId)).filter((u) => u);
    const before = state.players.length;
    state.players = state.players.filter((pl) => !userIds.includes(Number(pl.userId)));
    const who = dropped.map((d) => `user ${d.userId} (steam ${d.steamId}, discord ${d.discordId})`).join(', ');
    console.log(`livemap: ${service} drop players: ${who || 'none'}; removed ${before - state.players.length}, ${state.players.length} left`);
  });

  socket.on('disconnect', (reason) => console.log(`livemap: ${service} disconnected (${reason})`));
});

server.listen(PORT, HOST, () => {
  console.log(`backend stand-in listening on http://${HOST}:${PORT} (API under /api/, livemap on /socket/ namespace /livemap)`);
});
