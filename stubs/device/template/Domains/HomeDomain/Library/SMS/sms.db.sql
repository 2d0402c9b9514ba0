-- Sample device: messages (HomeDomain Library/SMS/sms.db), iOS 10, tables and columns as 003
-- MessageDB.cs and IOSClearUpManager.cs query them. Dates: seconds since 2001. The attachment
-- file is MediaDomain Library/SMS/Attachments/4a/10/.../IMG_0101.png.
CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));
CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service));
CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT, display_name TEXT, group_id TEXT, is_filtered INTEGER DEFAULT 0, successful_query INTEGER DEFAULT 1);
CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_delivered INTEGER DEFAULT 0, is_finished INTEGER DEFAULT 0, is_from_me INTEGER DEFAULT 0, is_read INTEGER DEFAULT 0, is_sent INTEGER DEFAULT 0, cache_has_attachments INTEGER DEFAULT 0, cache_roomnames TEXT, item_type INTEGER DEFAULT 0, group_title TEXT);
CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, created_date INTEGER DEFAULT 0, start_date INTEGER DEFAULT 0, filename TEXT, uti TEXT, mime_type TEXT, transfer_state INTEGER DEFAULT 0, is_outgoing INTEGER DEFAULT 0, user_info BLOB, transfer_name TEXT, total_bytes INTEGER DEFAULT 0);
CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id));
CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id));
CREATE TABLE message_attachment_join (message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, attachment_id INTEGER REFERENCES attachment (ROWID) ON DELETE CASCADE, UNIQUE(message_id, attachment_id));
-- as on iOS: a message no chat holds any more goes with its last chat_message_join row (MessageDB deletes a thread's joins)
CREATE TRIGGER after_delete_on_chat_message_join AFTER DELETE ON chat_message_join BEGIN DELETE FROM message WHERE ROWID = OLD.message_id AND (SELECT 1 FROM chat_message_join WHERE message_id = OLD.message_id LIMIT 1) IS NULL; END;

INSERT INTO _SqliteDatabaseProperties VALUES ('_ClientVersion', '10013');
INSERT INTO handle VALUES (1, '+491701111111', 'de', 'SMS', '+49 170 1111111');
INSERT INTO handle VALUES (2, '+34600222222', 'es', 'iMessage', '+34 600 222222');

INSERT INTO chat (ROWID, guid, style, state, account_id, chat_identifier, service_name, group_id)
  VALUES (1, 'SMS;-;+491701111111', 45, 3, 'p:0', '+491701111111', 'SMS', 'A1B2C3D4-0001-0000-0000-000000000001');
INSERT INTO chat (ROWID, guid, style, state, account_id, chat_identifier, service_name, group_id)
  VALUES (2, 'iMessage;-;+34600222222', 45, 3, 'e:0', '+34600222222', 'iMessage', 'A1B2C3D4-0002-0000-0000-000000000002');
INSERT INTO chat_handle_join VALUES (1, 1);
INSERT INTO chat_handle_join VALUES (2, 2);

INSERT INTO message (ROWID, guid, text, handle_id, service, account, date, is_delivered, is_finished, is_from_me, is_read, is_sent, cache_has_attachments)
  VALUES (1, 'MSG-0001', 'Are we still meeting at noon?', 1, 'SMS', 'p:0', 520100000, 1, 1, 0, 1, 0, 0);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, date, is_delivered, is_finished, is_from_me, is_read, is_sent, cache_has_attachments)
  VALUES (2, 'MSG-0002', 'Yes, see you at the cafe.', 1, 'SMS', 'p:0', 520100060, 1, 1, 1, 1, 1, 0);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, date, is_delivered, is_finished, is_from_me, is_read, is_sent, cache_has_attachments)
  VALUES (3, 'MSG-0003', 'Here is the photo of the boat.', 2, 'iMessage', 'e:0', 520200000, 1, 1, 0, 1, 0, 1);
INSERT INTO message (ROWID, guid, text, handle_id, service, account, date, is_delivered, is_finished, is_from_me, is_read, is_sent, cache_has_attachments)
  VALUES (4, 'MSG-0004', 'Nice, thanks!', 2, 'iMessage', 'e:0', 520200120, 1, 1, 1, 1, 1, 0);
INSERT INTO chat_message_join VALUES (1, 1);
INSERT INTO chat_message_join VALUES (1, 2);
INSERT INTO chat_message_join VALUES (2, 3);
INSERT INTO chat_message_join VALUES (2, 4);

INSERT INTO attachment (ROWID, guid, created_date, start_date, filename, uti, mime_type, transfer_state, is_outgoing, transfer_name, total_bytes)
  VALUES (1, 'ATT-0001', 520200000, 0, '~/Library/SMS/Attachments/4a/10/5D2F6C1E-7A1B-4C2D-9E3F-0A1B2C3D4E5F/IMG_0101.png', 'public.png', 'image/png', 5, 0, 'IMG_0101.png', 69);
INSERT INTO message_attachment_join VALUES (3, 1);

-- a message the user deleted on the phone: its row is gone, its text stays in the free space
PRAGMA secure_delete = OFF;
INSERT INTO message (ROWID, guid, text, handle_id, service, date) VALUES (5, 'MSG-0005', 'deleted message remnant', 1, 'SMS', 520100120);
DELETE FROM message WHERE ROWID = 5;
