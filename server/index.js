// Parse REST server for the game's async online games, bound to this machine only.
// package.json pins router 2.2.0: parse-server's /batch route reads the route parameters the way
// router 2.2 leaves them (router 2.3 makes every batch request fail).
const crypto = require('crypto');
const express = require('express');
const { ParseServer } = require('parse-server');

const host = '127.0.0.1';
const port = parseInt(process.env.TBS_PARSE_PORT || '1337', 10);
const env = process.env;

async function main() {
  const server = new ParseServer({
    appId: env.TBS_PARSE_APP_ID || 'TBS',
    restAPIKey: env.TBS_PARSE_REST_KEY || undefined,
    masterKey: env.TBS_PARSE_MASTER_KEY || crypto.randomBytes(24).toString('hex'),
    databaseURI: env.TBS_PARSE_DATABASE_URI || 'postgres://tbs:tbs@127.0.0.1:5432/tbs',
    serverURL: `http://${host}:${port}/1`,
    // Password reset mails go to this server's log; no mail host is called.
    appName: 'TBS',
    publicServerURL: `http://${host}:${port}/1`,
    emailAdapter: { sendMail: mail => console.log(`mail to ${mail.to}: ${mail.subject}\n${mail.text}`) },
    // Players look each other up by user name (invites), as on the hosted service.
    enforcePrivateUsers: false,
    // The game's classes (Session, SessionMsg, SessionInvite, SessionChat, CloudSave) come with their first object.
    allowClientClassCreation: true,
    cloud: Parse => {
      // Seats follow the order of playerIds (names beside them), chat shows messages in order; the
      // PostgreSQL adapter's AddUnique loses the order, so the joined list is saved whole instead.
      const keepOrder = (req, key) => {
        if (req.object.dirty(key)) req.object.set(key, req.object.get(key));
      };
      Parse.Cloud.beforeSave('SessionChat', req => keepOrder(req, 'messages'));
      Parse.Cloud.beforeSave('Session', req => {
        keepOrder(req, 'playerIds');
        keepOrder(req, 'playerNames');
        // A game's free seats: the match search asks for openSlots > 0, the game list reads seatsAvailable.
        const free = (req.object.get('maxPlayers') || 0) - (req.object.get('playerIds') || []).length;
        req.object.set('openSlots', free);
        req.object.set('seatsAvailable', free);
      });
      // A player's games: {"playerIds":"<id>"} asks for the arrays holding the id, which the
      // PostgreSQL adapter only answers in the $all form.
      Parse.Cloud.beforeFind('Session', req => {
        const id = req.query._where.playerIds;
        if (typeof id === 'string') req.query.containsAll('playerIds', [id]);
      });
    },
  });
  await server.start();
  // The game sends an invite slot left empty as null ("I2": null). A create leaves nulls out, so
  // PostgreSQL makes no column for them, and a later update that names one fails: the Session
  // fields that may come as null are declared before the server answers.
  const schema = await server.config.databaseController.loadSchema();
  await schema.enforceClassExists('Session');
  for (const field of ['I1', 'I2', 'I3']) await schema.enforceFieldExists('Session', field, 'String');
  const app = express();
  app.use('/1', server.app);
  app.listen(port, host, () => console.log(`parse-server listening on http://${host}:${port}/1/`));
}

main().catch(err => {
  console.error(err);
  process.exit(1);
});
