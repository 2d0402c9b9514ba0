-- Sample device: Safari history (AppDomain-com.apple.mobilesafari Library/Safari/History.db), iOS 10.
-- visit_time: seconds since 2001.
CREATE TABLE history_items (id INTEGER PRIMARY KEY AUTOINCREMENT, url TEXT NOT NULL UNIQUE, domain_expansion TEXT NULL, visit_count INTEGER NOT NULL, daily_visit_counts BLOB NOT NULL, weekly_visit_counts BLOB NULL, autocomplete_triggers BLOB NULL, should_recompute_derived_visit_counts INTEGER NOT NULL, visit_count_score INTEGER NOT NULL);
CREATE TABLE history_visits (id INTEGER PRIMARY KEY AUTOINCREMENT, history_item INTEGER NOT NULL REFERENCES history_items(id) ON DELETE CASCADE, visit_time REAL NOT NULL, title TEXT NULL, load_successful BOOLEAN NOT NULL DEFAULT 1, http_non_get BOOLEAN NOT NULL DEFAULT 0, synthesized BOOLEAN NOT NULL DEFAULT 0, redirect_source INTEGER NULL UNIQUE REFERENCES history_visits(id) ON DELETE CASCADE, redirect_destination INTEGER NULL UNIQUE REFERENCES history_visits(id) ON DELETE CASCADE, origin INTEGER NOT NULL DEFAULT 0, generation INTEGER NOT NULL DEFAULT 0, attributes INTEGER NOT NULL DEFAULT 0, score INTEGER NOT NULL DEFAULT 0);
CREATE TABLE history_tombstones (id INTEGER PRIMARY KEY AUTOINCREMENT, start_time REAL NOT NULL, end_time REAL NOT NULL, url TEXT, generation INTEGER NOT NULL DEFAULT 0);
CREATE TABLE metadata (key TEXT NOT NULL UNIQUE, value);
CREATE INDEX history_visits__last_visit ON history_visits (history_item, visit_time DESC, synthesized ASC);
INSERT INTO metadata VALUES ('version', 10);
INSERT INTO history_items VALUES (1, 'https://www.example.org/', 'example', 2, X'02', NULL, NULL, 0, 200);
INSERT INTO history_items VALUES (2, 'https://news.example.com/today', 'news.example', 1, X'01', NULL, NULL, 0, 100);
INSERT INTO history_items VALUES (3, 'https://maps.example.net/lisbon', 'maps.example', 1, X'01', NULL, NULL, 0, 100);
INSERT INTO history_visits (id, history_item, visit_time, title) VALUES (1, 1, 520600000.5, 'Example Domain');
INSERT INTO history_visits (id, history_item, visit_time, title) VALUES (2, 1, 520610000.5, 'Example Domain');
INSERT INTO history_visits (id, history_item, visit_time, title) VALUES (3, 2, 520620000.5, 'Today''s news');
INSERT INTO history_visits (id, history_item, visit_time, title) VALUES (4, 3, 520630000.5, 'Lisbon - Maps');
-- a page the user deleted on the phone: its rows are gone, its address stays in the free space
PRAGMA secure_delete = OFF;
INSERT INTO history_items VALUES (4, 'https://deleted.example/remnant', 'deleted', 1, X'01', NULL, NULL, 0, 100);
DELETE FROM history_items WHERE id = 4;
