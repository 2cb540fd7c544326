// Stand-in for a MongoDB server (wire protocol), for the IxneVio tests: MongoMailStore (MongoDB profiles),
// MongoPhoneSourceReader, the WelnoTix.MailClient MongoMailTemplateStore and WelnoTix.MongoDbFramework talk to it
// through the real MongoDB.Driver. Standalone server, no authentication, no sessions, data in memory only.
// Answers only the commands these callers send: hello/isMaster, ping, createIndexes, listIndexes,
// listCollections, find, getMore, killCursors, aggregate, insert, update, delete, findAndModify.
// Queries, projections, updates and pipelines are evaluated with mingo.
// Usage: node server.js [port]   (listens on 127.0.0.1, default port 27017)
'use strict';
const net = require('net');
const { BSON, EJSON, Long, ObjectId } = require('bson');
const mingo = require('mingo');

const OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;
const MAX_BATCH_BYTES = 8 * 1024 * 1024;
const dbs = new Map();          // db name -> Map(collection name -> { docs, indexes })
const cursors = new Map();      // cursor id -> { ns, docs }
let nextCursor = 1, nextRequest = 1, nextConnection = 1;

class CommandError extends Error {
  constructor(code, codeName, message) { super(message); this.code = code; this.codeName = codeName; }
}

function database(name) {
  if (!dbs.has(name)) dbs.set(name, new Map());
  return dbs.get(name);
}

function collection(db, name, create) {
  const colls = database(db);
  if (!colls.has(name) && create) {
    colls.set(name, { docs: [], indexes: [{ v: 2, key: { _id: 1 }, name: '_id_' }] });
  }
  return colls.get(name);
}

const clone = doc => BSON.deserialize(BSON.serialize(doc));
const same = (a, b) => Buffer.compare(BSON.serialize(a), BSON.serialize(b)) === 0;
const isOperatorDoc = v => v && typeof v === 'object' && v.constructor === Object && Object.keys(v).some(k => k.startsWith('$'));

function getPath(doc, path) {
  let v = doc;
  for (const part of path.split('.')) v = v == null ? undefined : v[part];
  return v === undefined ? null : v;
}

// _id first, then the fields in the stored document's order (a projection must not reorder them).
function ordered(doc, original) {
  const out = {};
  if ('_id' in doc) out._id = doc._id;
  for (const k of Object.keys(original)) if (k in doc && k !== '_id') out[k] = doc[k];
  return out;
}

// Rejects a document that would repeat the key of a unique index (always including _id) — error 11000.
function checkUnique(db, collName, coll, doc, except) {
  for (const ix of coll.indexes) {
    if (ix.name !== '_id_' && !ix.unique) continue;
    const fields = Object.keys(ix.key);
    const key = EJSON.stringify(fields.map(f => getPath(doc, f)), { relaxed: false });
    const clash = coll.docs.find(d => d !== except && EJSON.stringify(fields.map(f => getPath(d, f)), { relaxed: false }) === key);
    if (clash) {
      const shown = fields.map(f => `${f}: ${EJSON.stringify(getPath(doc, f))}`).join(', ');
      throw new CommandError(11000, 'DuplicateKey',
        `E11000 duplicate key error collection: ${db}.${collName} index: ${ix.name} dup key: { ${shown} }`);
    }
  }
}

function insertDoc(db, collName, doc) {
  const coll = collection(db, collName, true);
  if (doc._id === undefined) doc = { _id: new ObjectId(), ...doc };
  checkUnique(db, collName, coll, doc, null);
  coll.docs.push(doc);
  return doc;
}

function setPath(doc, path, value) {
  const parts = path.split('.');
  const last = parts.pop();
  for (const part of parts) doc = doc[part] = doc[part] && typeof doc[part] === 'object' ? doc[part] : {};
  doc[last] = value;
}

// The document an upsert starts from: the equality conditions of the query.
function upsertSeed(query, seed = {}) {
  for (const [k, v] of Object.entries(query || {})) {
    if (k === '$and') v.forEach(q => upsertSeed(q, seed));
    else if (k.startsWith('$') || v instanceof RegExp) continue;
    else if (isOperatorDoc(v)) { if ('$eq' in v) setPath(seed, k, v.$eq); }
    else setPath(seed, k, v);
  }
  return seed;
}

// Applies an update (operators, or a replacement that keeps the _id) to a document in place.
function applyUpdate(target, update) {
  if (isOperatorDoc(update)) {
    mingo.update(target, update);
    return target;
  }
  const id = target._id;
  for (const k of Object.keys(target)) delete target[k];
  return Object.assign(target, { _id: id }, update);
}

function upsertDoc(db, collName, query, update) {
  const seed = upsertSeed(query);
  const doc = isOperatorDoc(update) ? applyUpdate(seed, update) : { ...update };
  if (doc._id === undefined) doc._id = seed._id !== undefined ? seed._id : new ObjectId();
  return insertDoc(db, collName, { _id: doc._id, ...doc });
}

// Runs a write on a copy, so a duplicate key leaves the stored document unchanged.
function updateStored(db, collName, coll, stored, update) {
  const after = applyUpdate(clone(stored), update);
  checkUnique(db, collName, coll, after, stored);
  const changed = !same(stored, after);
  for (const k of Object.keys(stored)) delete stored[k];
  Object.assign(stored, after);
  return changed;
}

function matching(coll, filter) {
  return coll ? new mingo.Query(filter || {}).find(coll.docs).all() : [];
}

function cursorReply(ns, docs, batchSize, single, first = true, id = 0) {
  const batch = [];
  let bytes = 0;
  while (docs.length > 0 && (!batchSize || batch.length < batchSize)) {
    bytes += BSON.calculateObjectSize(docs[0]);
    if (batch.length > 0 && bytes > MAX_BATCH_BYTES) break;
    batch.push(docs.shift());
  }
  if (docs.length > 0 && !single) cursors.set(id = id || nextCursor++, { ns, docs });
  else id = 0;
  return { cursor: { [first ? 'firstBatch' : 'nextBatch']: batch, id: Long.fromNumber(id), ns }, ok: 1 };
}

// Write commands: each statement on its own, ordered ones stop at the first error.
function writeLoop(items, ordered, fn) {
  const result = { n: 0, ok: 1 }, errors = [];
  for (let i = 0; i < items.length; i++) {
    try { fn(items[i], i, result); } catch (e) {
      if (!(e instanceof CommandError)) throw e;
      errors.push({ index: i, code: e.code, codeName: e.codeName, errmsg: e.message });
      if (ordered !== false) break;
    }
  }
  if (errors.length) result.writeErrors = errors;
  return result;
}

const commands = {
  hello: (cmd, db, conn) => ({
    helloOk: true, isWritablePrimary: true, ismaster: true,
    maxBsonObjectSize: 16 * 1024 * 1024, maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000,
    localTime: new Date(), connectionId: conn.id, minWireVersion: 0, maxWireVersion: 21, readOnly: false, ok: 1,
  }),
  ping: () => ({ ok: 1 }),
  createIndexes(cmd, db) {
    const existed = collection(db, cmd.createIndexes) !== undefined;
    const coll = collection(db, cmd.createIndexes, true);
    const before = coll.indexes.length;
    for (const spec of cmd.indexes) {
      const name = spec.name || Object.entries(spec.key).map(([k, v]) => `${k}_${v}`).join('_');
      if (!coll.indexes.some(ix => ix.name === name)) coll.indexes.push({ v: 2, ...spec, name });
    }
    return { numIndexesBefore: before, numIndexesAfter: coll.indexes.length, createdCollectionAutomatically: !existed, ok: 1 };
  },
  listIndexes(cmd, db) {
    const coll = collection(db, cmd.listIndexes);
    if (!coll) throw new CommandError(26, 'NamespaceNotFound', `ns does not exist: ${db}.${cmd.listIndexes}`);
    return cursorReply(`${db}.${cmd.listIndexes}`, coll.indexes.slice(), cmd.cursor && cmd.cursor.batchSize);
  },
  listCollections(cmd, db) {
    const infos = [...database(db).keys()].map(name => ({ name, type: 'collection', options: {}, info: { readOnly: false } }));
    return cursorReply(`${db}.$cmd.listCollections`, matching({ docs: infos }, cmd.filter), cmd.cursor && cmd.cursor.batchSize);
  },
  find(cmd, db) {
    const coll = collection(db, cmd.find);
    let cursor = mingo.find(coll ? coll.docs : [], cmd.filter || {}, cmd.projection);
    if (cmd.sort && Object.keys(cmd.sort).length) cursor = cursor.sort(cmd.sort);
    if (cmd.skip) cursor = cursor.skip(cmd.skip);
    const limit = Math.abs(cmd.limit || 0);
    if (limit) cursor = cursor.limit(limit);
    let docs = cursor.all();
    if (cmd.projection && coll) {
      const originals = new Map(coll.docs.map(d => [d._id, d]));
      docs = docs.map(d => ordered(d, originals.get(d._id) || d));
    }
    return cursorReply(`${db}.${cmd.find}`, docs, cmd.batchSize, cmd.singleBatch || cmd.limit < 0);
  },
  getMore(cmd) {
    const id = Number(cmd.getMore);
    const cursor = cursors.get(id);
    if (!cursor) throw new CommandError(43, 'CursorNotFound', `cursor id ${id} not found`);
    cursors.delete(id);
    return cursorReply(cursor.ns, cursor.docs, cmd.batchSize, false, false, id);
  },
  killCursors(cmd) {
    const ids = (cmd.cursors || []).map(Number);
    ids.forEach(id => cursors.delete(id));
    return { cursorsKilled: ids.map(id => Long.fromNumber(id)), cursorsNotFound: [], cursorsAlive: [], cursorsUnknown: [], ok: 1 };
  },
  aggregate(cmd, db) {
    const coll = collection(db, cmd.aggregate);
    const docs = mingo.aggregate(coll ? coll.docs : [], cmd.pipeline || []);
    return cursorReply(`${db}.${cmd.aggregate}`, docs, cmd.cursor && cmd.cursor.batchSize);
  },
  insert(cmd, db) {
    return writeLoop(cmd.documents || [], cmd.ordered, (doc, i, result) => { insertDoc(db, cmd.insert, doc); result.n++; });
  },
  update(cmd, db) {
    let modified = 0;
    const upserted = [];
    const result = writeLoop(cmd.updates || [], cmd.ordered, (u, i, res) => {
      const coll = collection(db, cmd.update);
      let hits = matching(coll, u.q);
      if (!u.multi) hits = hits.slice(0, 1);
      if (hits.length === 0 && u.upsert) {
        upserted.push({ index: i, _id: upsertDoc(db, cmd.update, u.q, u.u)._id });
        res.n++;
        return;
      }
      for (const stored of hits) { if (updateStored(db, cmd.update, coll, stored, u.u)) modified++; res.n++; }
    });
    result.nModified = modified;
    if (upserted.length) result.upserted = upserted;
    return result;
  },
  delete(cmd, db) {
    return writeLoop(cmd.deletes || [], cmd.ordered, (d, i, result) => {
      const coll = collection(db, cmd.delete);
      let hits = matching(coll, d.q);
      if (d.limit === 1) hits = hits.slice(0, 1);
      coll && (coll.docs = coll.docs.filter(doc => !hits.includes(doc)));
      result.n += hits.length;
    });
  },
  findAndModify(cmd, db) {
    const coll = collection(db, cmd.findAndModify);
    let cursor = mingo.find(coll ? coll.docs : [], cmd.query || {});
    if (cmd.sort && Object.keys(cmd.sort).length) cursor = cursor.sort(cmd.sort);
    const stored = cursor.limit(1).all()[0];
    let value = null, lastErrorObject;
    if (stored) {
      const before = clone(stored);
      updateStored(db, cmd.findAndModify, coll, stored, cmd.update);
      value = cmd.new ? clone(stored) : before;
      lastErrorObject = { n: 1, updatedExisting: true };
    } else if (cmd.upsert) {
      const doc = upsertDoc(db, cmd.findAndModify, cmd.query, cmd.update);
      value = cmd.new ? clone(doc) : null;
      lastErrorObject = { n: 1, updatedExisting: false, upserted: doc._id };
    } else {
      lastErrorObject = { n: 0, updatedExisting: false };
    }
    if (value && cmd.fields) value = mingo.find([value], {}, cmd.fields).all()[0];
    return { lastErrorObject, value, ok: 1 };
  },
};
commands.isMaster = commands.ismaster = commands.hello;

function runCommand(cmd, db, conn) {
  const name = Object.keys(cmd)[0];
  const handler = commands[name];
  try {
    if (!handler) throw new CommandError(59, 'CommandNotFound', `no such command: '${name}'`);
    return handler(cmd, db, conn);
  } catch (e) {
    if (!(e instanceof CommandError)) console.error(e);
    return { ok: 0, errmsg: e.message, code: e.code || 8, codeName: e.codeName || 'UnknownError' };
  }
}

function header(length, responseTo, opCode) {
  const h = Buffer.alloc(16);
  h.writeInt32LE(length, 0); h.writeInt32LE(nextRequest++, 4); h.writeInt32LE(responseTo, 8); h.writeInt32LE(opCode, 12);
  return h;
}

function readDoc(buf, offset) {
  const size = buf.readInt32LE(offset);
  return [BSON.deserialize(buf.subarray(offset, offset + size)), offset + size];
}

function cstring(buf, offset) {
  const end = buf.indexOf(0, offset);
  return [buf.toString('utf8', offset, end), end + 1];
}

// One complete message: OP_QUERY (the driver's first hello) is answered with OP_REPLY, OP_MSG with OP_MSG.
function handleMessage(conn, msg) {
  const requestId = msg.readInt32LE(4), opCode = msg.readInt32LE(12);
  if (opCode === OP_QUERY) {
    let [ns, off] = cstring(msg, 20);
    let [query] = readDoc(msg, off + 8);
    if (query.$query) query = query.$query;
    const body = BSON.serialize(runCommand(query, ns.split('.')[0], conn), { ignoreUndefined: true });
    const fixed = Buffer.alloc(20);
    fixed.writeInt32LE(0, 0); fixed.writeBigInt64LE(0n, 4); fixed.writeInt32LE(0, 12); fixed.writeInt32LE(1, 16);
    conn.socket.write(Buffer.concat([header(16 + 20 + body.length, requestId, OP_REPLY), fixed, body]));
  } else if (opCode === OP_MSG) {
    const flags = msg.readUInt32LE(16);
    const end = msg.length - (flags & 1 ? 4 : 0);
    let off = 20, cmd = null;
    while (off < end) {
      const kind = msg[off++];
      if (kind === 0) { [cmd, off] = readDoc(msg, off); continue; }
      const sectionEnd = off + msg.readInt32LE(off);
      let [id, p] = cstring(msg, off + 4);
      const docs = [];
      while (p < sectionEnd) { let doc; [doc, p] = readDoc(msg, p); docs.push(doc); }
      (cmd = cmd || {})[id] = docs;
      off = sectionEnd;
    }
    const reply = runCommand(cmd, cmd.$db || 'admin', conn);
    if (flags & 2) return; // moreToCome: the client wants no answer
    const body = BSON.serialize(reply, { ignoreUndefined: true });
    const fixed = Buffer.alloc(5);
    conn.socket.write(Buffer.concat([header(16 + 5 + body.length, requestId, OP_MSG), fixed, body]));
  } else {
    console.error(`unsupported opCode ${opCode}`);
    conn.socket.destroy();
  }
}

const server = net.createServer(socket => {
  const conn = { id: nextConnection++, socket };
  let pending = Buffer.alloc(0);
  socket.on('data', data => {
    pending = Buffer.concat([pending, data]);
    while (pending.length >= 4 && pending.length >= pending.readInt32LE(0)) {
      const size = pending.readInt32LE(0);
      handleMessage(conn, pending.subarray(0, size));
      pending = pending.subarray(size);
    }
  });
  socket.on('error', () => {});
});
const port = Number(process.argv[2] || 27017);
server.listen(port, '127.0.0.1', () => console.log(`MongoDB stand-in on 127.0.0.1:${port}`));
