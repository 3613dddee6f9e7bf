-- The KRA verification page's database (MariaDB): menu and rights, verified records, partners and documents,
-- and the procedures the page calls. Loading it again is harmless.
CREATE DATABASE IF NOT EXISTS kra;
CREATE USER IF NOT EXISTS 'kra'@'127.0.0.1' IDENTIFIED BY 'kra';
GRANT ALL ON kra.* TO 'kra'@'127.0.0.1';
USE kra;

CREATE TABLE IF NOT EXISTS tbl_Menu (MenuID INT PRIMARY KEY, MenuName VARCHAR(100), MenuUrl VARCHAR(255));
CREATE TABLE IF NOT EXISTS tbl_UserRights (UserID INT, MenuID INT, PRIMARY KEY (UserID, MenuID));
INSERT IGNORE INTO tbl_Menu VALUES (1, 'KRA Verification', 'KRA/KraVerification.aspx');
INSERT IGNORE INTO tbl_UserRights VALUES (1, 1);

CREATE TABLE IF NOT EXISTS tbl_KRA_Record (RowID INT AUTO_INCREMENT PRIMARY KEY, ApplicationNo VARCHAR(50), CompanyID VARCHAR(50),
    FormNo VARCHAR(16), ClientCat CHAR(1), RecordXML LONGTEXT, VerifiedOn DATETIME);
CREATE TABLE IF NOT EXISTS tbl_KRA_Partner (PartnerID INT AUTO_INCREMENT PRIMARY KEY, ParentID INT, PartnerName VARCHAR(200), PAN VARCHAR(20));
CREATE TABLE IF NOT EXISTS tbl_KRA_AttachDoc (DocID INT AUTO_INCREMENT PRIMARY KEY, FormNo VARCHAR(20), DocPath VARCHAR(500),
    VerifyUser INT, VerifiedOn DATETIME);

DELIMITER //

-- The text at Path (an element name, or *[n] for the n-th child) of the Record-th KRA element.
CREATE OR REPLACE FUNCTION KraField(Xml LONGTEXT, Record INT, Path VARCHAR(50)) RETURNS TEXT DETERMINISTIC
RETURN ExtractValue(Xml, CONCAT('/NewDataSet/KRA[', Record, ']/', Path)) //

-- Whether the checker's and the maker's KYC details (ClientCat, ApplicantName and elements 7 to 76) all agree.
CREATE OR REPLACE FUNCTION KraDetailsMatch(Xml LONGTEXT, Checker INT, Maker INT) RETURNS BOOLEAN DETERMINISTIC
BEGIN
    DECLARE j INT DEFAULT 6;
    WHILE j <= 77 DO
        IF BINARY KraField(Xml, Checker, CONCAT('*[', j, ']')) <> BINARY KraField(Xml, Maker, CONCAT('*[', j, ']')) THEN
            RETURN FALSE;
        END IF;
        SET j = j + 1;
    END WHILE;
    RETURN TRUE;
END //

CREATE OR REPLACE PROCEDURE KraVerification(IN CallFor VARCHAR(30), IN CallBy VARCHAR(100), IN FromDate DATETIME, IN ToDate DATETIME,
    IN FormNo VARCHAR(16), IN Company LONGTEXT, IN KraXML LONGTEXT, IN KraXMLMakerPartner LONGTEXT, IN ParentPartnerID VARCHAR(16))
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT;
    IF CallFor = 'Record' AND CallBy IN ('SingleVerifyList', 'DoubleVerifyList') THEN
        DROP TEMPORARY TABLE IF EXISTS KraList;
        CREATE TEMPORARY TABLE KraList (Pos INT, ApplicationNo VARCHAR(50), CompanyID VARCHAR(50), EntryType VARCHAR(1), EntryDate DATE,
            FormNo VARCHAR(16), ClientCat VARCHAR(1), ApplicantName VARCHAR(200), DocVerified VARCHAR(1), DocVerifiedContactPerson VARCHAR(1));
        SET n = ExtractValue(KraXML, 'count(/NewDataSet/KRA)');
        WHILE i <= n DO
            INSERT INTO KraList VALUES (i, KraField(KraXML, i, 'ApplicationNo'), KraField(KraXML, i, 'CompanyID'),
                KraField(KraXML, i, 'EntryProfileType'), KraField(KraXML, i, 'EntryDate'), KraField(KraXML, i, 'FormNo'),
                KraField(KraXML, i, 'ClientCat'), KraField(KraXML, i, 'ApplicantName'),
                KraField(KraXML, i, 'DocumentLedgarCompleted'), KraField(KraXML, i, 'DocumentPartnerLedgarCompleted'));
            SET i = i + 1;
        END WHILE;
        IF CallBy = 'SingleVerifyList' THEN
            SELECT l.ApplicationNo, l.CompanyID, l.FormNo, l.ApplicantName, l.ClientCat, l.DocVerified, l.DocVerifiedContactPerson,
                'Single' AS MatchStatus
            FROM KraList l
            WHERE l.EntryType IN ('F', 'P') AND l.EntryDate BETWEEN DATE(FromDate) AND DATE(ToDate)
                AND FIND_IN_SET(l.CompanyID, REPLACE(Company, ' ', ''));
        ELSE
            SELECT c.ApplicationNo, c.CompanyID, c.FormNo, c.ApplicantName, c.ClientCat, c.DocVerified, c.DocVerifiedContactPerson,
                IF(KraDetailsMatch(KraXML, c.Pos, m.Pos), 'Matched', 'UnMatched') AS MatchStatus
            FROM KraList c JOIN KraList m ON m.ApplicationNo = c.ApplicationNo AND m.CompanyID = c.CompanyID AND m.EntryType = 'M'
            WHERE c.EntryType = 'C' AND c.EntryDate BETWEEN DATE(FromDate) AND DATE(ToDate)
                AND FIND_IN_SET(c.CompanyID, REPLACE(Company, ' ', ''));
        END IF;
    ELSEIF CallFor = 'Record' AND CallBy = 'AddVerify_Main' THEN
        INSERT INTO tbl_KRA_Record (ApplicationNo, CompanyID, FormNo, ClientCat, RecordXML, VerifiedOn)
        VALUES (KraField(KraXML, 1, 'ApplicationNo'), KraField(KraXML, 1, 'CompanyID'), KraField(KraXML, 1, 'FormNo'),
            KraField(KraXML, 1, 'ClientCat'), KraXML, NOW());
        SELECT LAST_INSERT_ID() AS RowID;
    ELSEIF CallFor = 'PartnerRecord' AND CallBy = 'AddVerify_Partner' THEN
        SET n = ExtractValue(KraXML, 'count(/NewDataSet/KRAPartner)');
        WHILE i <= n DO
            INSERT INTO tbl_KRA_Partner (ParentID, PartnerName, PAN)
            VALUES (ParentPartnerID, ExtractValue(KraXML, CONCAT('/NewDataSet/KRAPartner[', i, ']/PartnerName')),
                ExtractValue(KraXML, CONCAT('/NewDataSet/KRAPartner[', i, ']/PAN')));
            SET i = i + 1;
        END WHILE;
        SELECT 'Partner_Record_Verified' AS Result;
    ELSE
        SELECT NULL AS Result FROM DUAL WHERE FALSE;
    END IF;
END //

-- Saves each KRADocRecord of KraDocXML (its child element 4 holds "<folder>~<folder>/<file name>").
CREATE OR REPLACE PROCEDURE Kra_Insert_AttachDoc(IN ContactID VARCHAR(20), IN VerifyUser INT, IN KraDocXML LONGTEXT)
BEGIN
    DECLARE i INT DEFAULT 1;
    DECLARE n INT DEFAULT ExtractValue(KraDocXML, 'count(/NewDataSet/KRADocRecord)');
    WHILE i <= n DO
        INSERT INTO tbl_KRA_AttachDoc (FormNo, DocPath, VerifyUser, VerifiedOn)
        VALUES (ContactID, SUBSTRING_INDEX(ExtractValue(KraDocXML, CONCAT('/NewDataSet/KRADocRecord[', i, ']/*[5]')), '~', -1), VerifyUser, NOW());
        SET i = i + 1;
    END WHILE;
    SELECT 'Document_Verified' AS Result;
END //

DELIMITER ;
