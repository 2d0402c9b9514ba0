-- Sample device: contact pictures (HomeDomain Library/AddressBook/AddressBookImages.sqlitedb), iOS 10,
-- as 003 ContactDB.cs queries them.
CREATE TABLE ABThumbnailImage (record_id INTEGER, format INTEGER, derived_from_format INTEGER, data BLOB, UNIQUE(record_id, format));
CREATE TABLE ABFullSizeImage (record_id INTEGER, crop_x INTEGER, crop_y INTEGER, crop_width INTEGER, crop_height INTEGER, data BLOB, UNIQUE(record_id));
INSERT INTO ABThumbnailImage VALUES (1, 0, 0, X'89504E470D0A1A0A0000000D4948445200000001000000010806000000');
INSERT INTO ABFullSizeImage VALUES (1, 0, 0, 1, 1, X'89504E470D0A1A0A0000000D4948445200000001000000010806000000');
