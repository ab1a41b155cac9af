-- The Publications database. The database stand-in runs this when Publications.mdb is missing.
-- Dates are kept as text, in the form the program writes them; the dates the program sorts on order as
-- dates through the JetDate collation of the database stand-in. Yes/No fields hold -1 or 0.
CREATE TABLE [System] (NumberOfRuns INTEGER DEFAULT 0, Messages TEXT DEFAULT '', MN TEXT DEFAULT '', ISPCode TEXT DEFAULT '',
  [Exp] INTEGER DEFAULT 0, InstDate TEXT DEFAULT '', Font3 TEXT DEFAULT '', Font4 TEXT DEFAULT '', Font5 TEXT DEFAULT '',
  Font8 TEXT DEFAULT '', Font9 TEXT DEFAULT '', Font10 TEXT DEFAULT '');
CREATE TABLE Publications (PublicationID INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT, [Type] INTEGER, Abbreviation TEXT,
  Created TEXT, [Order] INTEGER DEFAULT 0, Selected INTEGER DEFAULT -1, Enabled INTEGER DEFAULT -1);
CREATE TABLE PubText (PubTextID INTEGER PRIMARY KEY AUTOINCREMENT, PublicationID INTEGER, [Section] TEXT, Chapter TEXT,
  [Text] TEXT, [Order] REAL, ChapterOrder TEXT, Created TEXT);
CREATE TABLE Bookmarks (BookmarkID INTEGER PRIMARY KEY AUTOINCREMENT, Created TEXT COLLATE JetDate, Description TEXT, CategoryID INTEGER,
  TypeCode TEXT, Abbreviation TEXT, PubTextID INTEGER, PublicationID INTEGER, Enabled INTEGER DEFAULT -1,
  [Section] TEXT, Chapter TEXT, Selected INTEGER DEFAULT 0);
CREATE TABLE Lists (ListID INTEGER PRIMARY KEY AUTOINCREMENT, Description TEXT, ListType INTEGER);
CREATE TABLE AudioFiles (AudioFilesID INTEGER PRIMARY KEY AUTOINCREMENT, FileName TEXT, Description TEXT, CategoryID INTEGER,
  Created TEXT COLLATE JetDate, Selected INTEGER DEFAULT 0, [Order] INTEGER DEFAULT 0);
CREATE TABLE Schedules (ScheduleID INTEGER PRIMARY KEY AUTOINCREMENT, AudioFile TEXT, Created TEXT, Description TEXT,
  CategoryID INTEGER, StartDate TEXT COLLATE JetDate, EndDate TEXT, Status TEXT, DaysOfWeek TEXT, TimesPlayed INTEGER DEFAULT 0, LastPlayed TEXT);
CREATE TABLE Dictionary (DictionaryID INTEGER PRIMARY KEY AUTOINCREMENT, Input TEXT, Output TEXT, Status TEXT, CategoryID INTEGER DEFAULT 0);

INSERT INTO [System] (NumberOfRuns) VALUES (0);
INSERT INTO Lists (Description, ListType) VALUES ('General', 1);
INSERT INTO Dictionary (Input, Output, Status) VALUES ('firmament', 'sky', 'Yes');

INSERT INTO Publications (Title, [Type], Abbreviation, Created, [Order]) VALUES ('King James Bible', 1, 'KJV', '', 1);
INSERT INTO PubText (PublicationID, [Section], Chapter, [Text], [Order], ChapterOrder) VALUES (1, 'Genesis', 'Chapter 1',
'1 In the beginning God created the heaven and the earth.
2 And the earth was without form, and void; and darkness was upon the face of the deep. And the Spirit of God moved upon the face of the waters.
3 And God said, Let there be light: and there was light.
4 And God saw the light, that it was good: and God divided the light from the darkness.
5 And God called the light Day, and the darkness he called Night. And the evening and the morning were the first day.
6 And God said, Let there be a firmament in the midst of the waters, and let it divide the waters from the waters.
7 And God made the firmament, and divided the waters which were under the firmament from the waters which were above the firmament: and it was so.
8 And God called the firmament Heaven. And the evening and the morning were the second day.', 1, '001');
INSERT INTO PubText (PublicationID, [Section], Chapter, [Text], [Order], ChapterOrder) VALUES (1, 'Genesis', 'Chapter 2',
'1 Thus the heavens and the earth were finished, and all the host of them.
2 And on the seventh day God ended his work which he had made; and he rested on the seventh day from all his work which he had made.
3 And God blessed the seventh day, and sanctified it: because that in it he had rested from all his work which God created and made.', 2, '002');

INSERT INTO Publications (Title, [Type], Abbreviation, Created, [Order]) VALUES ('Bible Words', 2, 'BW', '', 2);
INSERT INTO PubText (PublicationID, [Section], Chapter, [Text], [Order], ChapterOrder) VALUES (2, 'A to S', ' ',
'Abba - Father, a word of trust and nearness.
Amen - So be it; truly.
Firmament - The expanse of the sky above the earth.
Selah - A pause or rest, found in the Psalms.', 1, '001');
