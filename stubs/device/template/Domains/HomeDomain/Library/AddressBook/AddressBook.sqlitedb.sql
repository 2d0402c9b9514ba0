-- Sample device: the address book (HomeDomain Library/AddressBook/AddressBook.sqlitedb), iOS 10
-- tables and columns as 003 ContactDB.cs and WipeScan.cs query them. Times: seconds since 2001.
CREATE TABLE _SqliteDatabaseProperties (key TEXT, value TEXT, UNIQUE(key));
CREATE TABLE ABStore (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ExternalIdentifier TEXT, Type INTEGER, ConstraintsPath TEXT, ExternalModificationTag TEXT, ExternalSyncTag TEXT, AccountIdentifier TEXT, Enabled INTEGER DEFAULT 1);
CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, Last TEXT, Middle TEXT, FirstPhonetic TEXT, MiddlePhonetic TEXT, LastPhonetic TEXT, Organization TEXT, Department TEXT, Note TEXT, Kind INTEGER, Birthday TEXT, JobTitle TEXT, Nickname TEXT, Prefix TEXT, Suffix TEXT, FirstSort TEXT, LastSort TEXT, CreationDate INTEGER, ModificationDate INTEGER, CompositeNameFallback TEXT, ExternalIdentifier TEXT, ExternalModificationTag TEXT, ExternalUUID TEXT, StoreID INTEGER, DisplayName TEXT, ExternalRepresentation BLOB, FirstSortSection TEXT, LastSortSection TEXT, FirstSortLanguageIndex INTEGER DEFAULT 2147483647, LastSortLanguageIndex INTEGER DEFAULT 2147483647, PersonLink INTEGER DEFAULT -1, ImageURI TEXT, IsPreferredName INTEGER DEFAULT 1, guid TEXT DEFAULT (lower(hex(randomblob(16)))));
CREATE TABLE ABGroup (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ExternalIdentifier TEXT, StoreID INTEGER, ExternalModificationTag TEXT, ExternalRepresentation BLOB, ExternalUUID TEXT, guid TEXT);
CREATE TABLE ABGroupMembers (UID INTEGER PRIMARY KEY, group_id INTEGER, member_type INTEGER, member_id INTEGER, UNIQUE(group_id, member_type, member_id));
CREATE TABLE ABMultiValueLabel (value TEXT, UNIQUE(value));
CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT, guid TEXT);
CREATE TABLE ABMultiValueEntryKey (value TEXT, UNIQUE(value));
CREATE TABLE ABMultiValueEntry (parent_id INTEGER, key INTEGER, value TEXT, UNIQUE(parent_id, key));
CREATE TABLE ABPersonChanges (record INTEGER, type INTEGER, ExternalIdentifier TEXT, StoreID INTEGER, sequence_number INTEGER, guid TEXT, Changes INTEGER);
CREATE TABLE ABGroupChanges (record INTEGER, type INTEGER, ExternalIdentifier TEXT, StoreID INTEGER, sequence_number INTEGER);
CREATE TABLE ABPersonBasicChanges (record INTEGER, type INTEGER, sequence_number INTEGER);
CREATE TABLE ABPersonSearchKey (person_id INTEGER, source_id INTEGER, search_key TEXT, UNIQUE(person_id, source_id));
CREATE TABLE ABPhoneLastFour (multivalue_id INTEGER PRIMARY KEY, value TEXT);
CREATE VIRTUAL TABLE ABPersonFullTextSearch USING fts4(First, Last, Organization, Note, Phone, Email);
CREATE TABLE FirstSortSectionCount (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, LanguageIndex INTEGER, SortSection TEXT, count INTEGER);
CREATE TABLE FirstSortSectionCountTotal (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, LanguageIndex INTEGER, SortSection TEXT, count INTEGER);
CREATE TABLE LastSortSectionCount (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, LanguageIndex INTEGER, SortSection TEXT, count INTEGER);
CREATE TABLE LastSortSectionCountTotal (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, LanguageIndex INTEGER, SortSection TEXT, count INTEGER);
CREATE TABLE ClientSequence (sequence_number INTEGER, client_identifier TEXT);
CREATE TABLE ClientCursor (store_id INTEGER, client_identifier TEXT);

INSERT INTO _SqliteDatabaseProperties VALUES ('__CPRecordSequenceNumber', '12');
INSERT INTO _SqliteDatabaseProperties VALUES ('_ClientVersion', '140');
INSERT INTO ABStore (ROWID, Name, ExternalIdentifier, Type) VALUES (1, 'Local', NULL, 0);
INSERT INTO ClientCursor VALUES (1, 'com.apple.MobileAddressBook');

INSERT INTO ABPerson (ROWID, First, Last, Organization, Note, Kind, Birthday, FirstSort, LastSort, CreationDate, ModificationDate, StoreID, FirstSortSection, LastSortSection, guid)
  VALUES (1, 'Anna', 'Berger', 'Berger & Sons', 'met at the fair', 0, '473385600', 'Anna Berger', 'Berger Anna', 520000000, 520000100, 1, 'A', 'B', '2f0c1a6e-0001-4d6b-9a0e-6f2f3c0a0001');
INSERT INTO ABPerson (ROWID, First, Last, Organization, Kind, FirstSort, LastSort, CreationDate, ModificationDate, StoreID, FirstSortSection, LastSortSection, guid)
  VALUES (2, 'Carlos', 'Diaz', NULL, 0, 'Carlos Diaz', 'Diaz Carlos', 520000200, 520000300, 1, 'C', 'D', '2f0c1a6e-0002-4d6b-9a0e-6f2f3c0a0002');
INSERT INTO ABPerson (ROWID, First, Last, Organization, JobTitle, Kind, FirstSort, LastSort, CreationDate, ModificationDate, StoreID, FirstSortSection, LastSortSection, guid)
  VALUES (3, 'Eva', 'Fischer', 'Fischer GmbH', 'Engineer', 0, 'Eva Fischer', 'Fischer Eva', 520000400, 520000500, 1, 'E', 'F', '2f0c1a6e-0003-4d6b-9a0e-6f2f3c0a0003');

INSERT INTO ABMultiValueLabel (rowid, value) VALUES (1, '_$!<Mobile>!$_');
INSERT INTO ABMultiValueLabel (rowid, value) VALUES (2, '_$!<Home>!$_');
INSERT INTO ABMultiValueLabel (rowid, value) VALUES (3, '_$!<Work>!$_');
INSERT INTO ABMultiValueLabel (rowid, value) VALUES (4, 'Boat');
INSERT INTO ABMultiValueEntryKey (rowid, value) VALUES (1, 'Street');
INSERT INTO ABMultiValueEntryKey (rowid, value) VALUES (2, 'City');
INSERT INTO ABMultiValueEntryKey (rowid, value) VALUES (3, 'ZIP');
INSERT INTO ABMultiValueEntryKey (rowid, value) VALUES (4, 'Country');

-- property 3 phone, 4 email, 5 address
INSERT INTO ABMultiValue VALUES (1, 1, 3, 0, 1, '+49 170 1111111', 'mv-1');
INSERT INTO ABMultiValue VALUES (2, 1, 4, 0, 2, 'anna@example.org', 'mv-2');
INSERT INTO ABMultiValue VALUES (3, 2, 3, 0, 1, '+34 600 222222', 'mv-3');
INSERT INTO ABMultiValue VALUES (4, 3, 3, 0, 3, '+49 30 3333333', 'mv-4');
INSERT INTO ABMultiValue VALUES (5, 3, 3, 1, 4, '+49 171 4444444', 'mv-5');
INSERT INTO ABMultiValue VALUES (6, 3, 5, 0, 3, NULL, 'mv-6');
INSERT INTO ABMultiValueEntry VALUES (6, 1, 'Hauptstr. 5');
INSERT INTO ABMultiValueEntry VALUES (6, 2, 'Berlin');
INSERT INTO ABMultiValueEntry VALUES (6, 3, '10115');
INSERT INTO ABMultiValueEntry VALUES (6, 4, 'Germany');
INSERT INTO ABPhoneLastFour VALUES (1, '1111');
INSERT INTO ABPhoneLastFour VALUES (3, '2222');
INSERT INTO ABPhoneLastFour VALUES (4, '3333');
INSERT INTO ABPhoneLastFour VALUES (5, '4444');

INSERT INTO ABGroup (ROWID, Name, StoreID, guid) VALUES (1, 'Friends', 1, 'grp-1');
INSERT INTO ABGroupMembers VALUES (1, 1, 0, 1);
INSERT INTO ABGroupMembers VALUES (2, 1, 0, 2);

INSERT INTO ABPersonSearchKey VALUES (1, 0, 'Anna Berger');
INSERT INTO ABPersonSearchKey VALUES (2, 0, 'Carlos Diaz');
INSERT INTO ABPersonSearchKey VALUES (3, 0, 'Eva Fischer');
INSERT INTO ABPersonFullTextSearch (docid, First, Last, Organization, Note, Phone, Email) VALUES (1, 'Anna', 'Berger', 'Berger & Sons', 'met at the fair', '+49 170 1111111', 'anna@example.org');
INSERT INTO ABPersonFullTextSearch (docid, First, Last, Organization, Note, Phone, Email) VALUES (2, 'Carlos', 'Diaz', NULL, NULL, '+34 600 222222', NULL);
INSERT INTO ABPersonFullTextSearch (docid, First, Last, Organization, Note, Phone, Email) VALUES (3, 'Eva', 'Fischer', 'Fischer GmbH', NULL, '+49 30 3333333 +49 171 4444444', NULL);
INSERT INTO FirstSortSectionCount (LanguageIndex, SortSection, count) VALUES (0, 'A', 1), (0, 'C', 1), (0, 'E', 1);
INSERT INTO LastSortSectionCount (LanguageIndex, SortSection, count) VALUES (0, 'B', 1), (0, 'D', 1), (0, 'F', 1);
INSERT INTO FirstSortSectionCountTotal (LanguageIndex, SortSection, count) VALUES (0, 'A', 1), (0, 'C', 1), (0, 'E', 1);
INSERT INTO LastSortSectionCountTotal (LanguageIndex, SortSection, count) VALUES (0, 'B', 1), (0, 'D', 1), (0, 'F', 1);

-- a contact the user deleted on the phone: its row is gone, its text stays in the free space
PRAGMA secure_delete = OFF;
INSERT INTO ABPerson (ROWID, First, Last, Note, Kind, StoreID) VALUES (4, 'Gerda', 'Hartmann', 'deleted contact remnant', 0, 1);
DELETE FROM ABPerson WHERE ROWID = 4;
