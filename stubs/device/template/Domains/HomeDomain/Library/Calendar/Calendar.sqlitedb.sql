-- Sample device: calendar and reminders (HomeDomain Library/Calendar/Calendar.sqlitedb), iOS 10.
-- Dates: seconds since 2001. The partial erase scrubs this database's deleted rows (EraserSqlistDB).
CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));
CREATE TABLE Store (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, type INTEGER, disabled INTEGER DEFAULT 0, external_id TEXT);
CREATE TABLE Calendar (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, store_id INTEGER, title TEXT, flags INTEGER, color TEXT, type TEXT, external_id TEXT, UUID TEXT, entity_type INTEGER DEFAULT 0);
CREATE TABLE Location (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, address TEXT, latitude REAL, longitude REAL, item_owner_id INTEGER);
CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, summary TEXT, location_id INTEGER, description TEXT, start_date REAL, start_tz TEXT, end_date REAL, all_day INTEGER, calendar_id INTEGER, orig_item_id INTEGER DEFAULT 0, status INTEGER DEFAULT 0, entity_type INTEGER DEFAULT 2, priority INTEGER DEFAULT 0, due_date REAL, completion_date REAL, creation_date REAL, last_modified REAL, UUID TEXT, hidden INTEGER DEFAULT 0);
CREATE TABLE Alarm (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, trigger_date REAL, trigger_interval INTEGER, calendaritem_owner_id INTEGER);
INSERT INTO _SqliteDatabaseProperties VALUES ('_ClientVersion', '18');
INSERT INTO Store VALUES (1, 'Default', 0, 0, NULL);
INSERT INTO Calendar (ROWID, store_id, title, flags, color, type, UUID, entity_type) VALUES (1, 1, 'Home', 0, '#1BADF8', 'local', 'CAL-HOME', 2);
INSERT INTO Calendar (ROWID, store_id, title, flags, color, type, UUID, entity_type) VALUES (2, 1, 'Reminders', 0, '#FF9500', 'local', 'CAL-REMINDERS', 3);
INSERT INTO Location VALUES (1, 'Cafe Central', 'Hauptstr. 1, Berlin', 52.52, 13.40, 1);
INSERT INTO CalendarItem (ROWID, summary, location_id, description, start_date, start_tz, end_date, all_day, calendar_id, entity_type, creation_date, last_modified, UUID)
  VALUES (1, 'Lunch with Anna', 1, 'bring the photos', 520700000, 'Europe/Berlin', 520703600, 0, 1, 2, 520690000, 520690000, 'EV-0001');
INSERT INTO CalendarItem (ROWID, summary, start_date, start_tz, end_date, all_day, calendar_id, entity_type, creation_date, last_modified, UUID)
  VALUES (2, 'Dentist', 520800000, 'Europe/Berlin', 520801800, 0, 1, 2, 520690100, 520690100, 'EV-0002');
INSERT INTO CalendarItem (ROWID, summary, all_day, calendar_id, entity_type, due_date, creation_date, last_modified, UUID)
  VALUES (3, 'Buy a birthday present', 0, 2, 3, 520900000, 520690200, 520690200, 'RM-0003');
INSERT INTO Alarm VALUES (1, NULL, -900, 1);
-- an event the user deleted on the phone: its row is gone, its text stays in the free space
PRAGMA secure_delete = OFF;
INSERT INTO CalendarItem (ROWID, summary, calendar_id, entity_type, UUID) VALUES (4, 'deleted event remnant', 1, 2, 'EV-0004');
DELETE FROM CalendarItem WHERE ROWID = 4;
