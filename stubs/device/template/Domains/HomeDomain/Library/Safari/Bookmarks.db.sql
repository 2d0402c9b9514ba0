-- Sample device: Safari bookmarks (HomeDomain Library/Safari/Bookmarks.db), iOS 10, as 003 WipeScan.cs
-- queries them (type 0 bookmark, 1 folder).
CREATE TABLE bookmarks (id INTEGER PRIMARY KEY AUTOINCREMENT, special_id INTEGER DEFAULT 0, parent INTEGER, type INTEGER, title TEXT, url TEXT COLLATE NOCASE, num_children INTEGER DEFAULT 0, editable INTEGER DEFAULT 1, deletable INTEGER DEFAULT 1, hidden INTEGER DEFAULT 0, hidden_ancestor_count INTEGER DEFAULT 0, order_index INTEGER NOT NULL, external_uuid TEXT, read INTEGER DEFAULT NULL, last_modified REAL DEFAULT NULL, server_id TEXT, sync_key TEXT, added INTEGER DEFAULT 1, deleted INTEGER DEFAULT 0, extra_attributes BLOB);
CREATE TABLE bookmark_title_words (id INTEGER PRIMARY KEY, bookmark_id INTEGER NOT NULL REFERENCES bookmarks(id) ON DELETE CASCADE, word TEXT, word_index INTEGER);
CREATE TABLE generations (generation INTEGER);
INSERT INTO generations VALUES (3);
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid) VALUES (0, 0, NULL, 1, 'Root', NULL, 2, 0, 0, 0, 'Root');
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid) VALUES (1, 1, 0, 1, 'BookmarksBar', NULL, 0, 0, 0, 0, 'BookmarksBar');
INSERT INTO bookmarks (id, special_id, parent, type, title, url, num_children, editable, deletable, order_index, external_uuid) VALUES (2, 0, 0, 1, 'BookmarksMenu', NULL, 3, 0, 0, 1, 'BookmarksMenu');
INSERT INTO bookmarks (id, parent, type, title, url, order_index, external_uuid) VALUES (3, 2, 0, 'Example', 'https://www.example.org/', 0, 'B0000000-0003-4000-8000-000000000003');
INSERT INTO bookmarks (id, parent, type, title, url, order_index, external_uuid) VALUES (4, 2, 0, 'Weather', 'https://weather.example.com/berlin', 1, 'B0000000-0004-4000-8000-000000000004');
INSERT INTO bookmarks (id, parent, type, title, url, order_index, external_uuid) VALUES (5, 2, 0, 'Recipes', 'https://food.example.net/recipes', 2, 'B0000000-0005-4000-8000-000000000005');
INSERT INTO bookmark_title_words (bookmark_id, word, word_index) VALUES (3, 'example', 0), (4, 'weather', 0), (5, 'recipes', 0);
