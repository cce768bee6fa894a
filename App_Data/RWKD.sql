CREATE TABLE KnowledgeClass (DataCode TEXT PRIMARY KEY, ClassName TEXT);
CREATE TABLE FileInfo (Id INTEGER PRIMARY KEY, FileName TEXT, FormatType TEXT, FileCode TEXT DEFAULT '', DataCode TEXT, BrowseCount INTEGER DEFAULT 0);
INSERT INTO KnowledgeClass VALUES ('01', 'Papers'), ('02', 'Documents'), ('03', 'Videos');
INSERT INTO FileInfo (Id, FileName, FormatType, FileCode, DataCode) VALUES
 (1, 'Irrigation_and_crop_yield', 'xml', '', '01'),
 (2, 'Field survey report', 'docx', '', '02'),
 (3, 'Irrigation training video', 'mp4', 'training.mp4', '03'),
 (4, 'Soil survey notes', 'docx', '', '02');
