-- Stand-in for the directory database (unitydirdb) of a Calranex Unity Connection server, on PostgreSQL: only the
-- views, columns and functions MessageArchiver names (its views as plain tables of the same names), the message
-- store the CUMI stand-in serves, and a small sample: one login holding the 'Mailbox Access Delegate Account' role,
-- one user with two one-part voice messages, and the handlers, list and contact a server holds.
CREATE DOMAIN lvarchar AS text;
CREATE FUNCTION fn_tolower(text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT lower($1)';
CREATE VIEW syscolumns AS
    SELECT attrelid::int AS tabid, attname::text AS colname FROM pg_attribute WHERE attnum > 0 AND NOT attisdropped;

CREATE TABLE vw_Configuration (FullName text PRIMARY KEY, Value text);
CREATE TABLE vw_Role (ObjectId text PRIMARY KEY, RoleName text);
CREATE TABLE vw_Policy (Alias text, RoleObjectId text);
CREATE TABLE vw_StreamFile (FileName text PRIMARY KEY, TimeDeleted timestamp, AuditAlias text, AuditComponent text);
CREATE TABLE vw_AlternateContactNumber (MenuEntryObjectId text, TransferNumber text);
CREATE TABLE vw_GlobalUser (ObjectId text, Alias text, DisplayName text, DTMFAccessId text, PartitionObjectId text,
                            LocationObjectId text, IsTemplate smallint);
CREATE TABLE vw_Subscriber (ObjectId text, CallHandlerObjectId text, Alias text, FirstName text, LastName text,
                            DisplayName text, DTMFAccessId text, PartitionObjectId text, LocationObjectId text, IsTemplate smallint);
CREATE TABLE vw_CallHandler (ObjectId text, DisplayName text, DTMFAccessId text, PartitionObjectId text,
                             Recipient_SubscriberObjectId text, IsPrimary smallint, IsTemplate smallint, LocationObjectId text);
CREATE TABLE vw_InterviewHandler (ObjectId text, DisplayName text, DTMFAccessId text, PartitionObjectId text);
CREATE TABLE vw_DirectoryHandler (ObjectId text, DisplayName text, DTMFAccessId text, PartitionObjectId text);
CREATE TABLE vw_Handler (ObjectId text, ObjectType smallint);
CREATE TABLE vw_DistributionList (ObjectId text, Alias text, DisplayName text, DTMFAccessId text, PartitionObjectId text,
                                  LocationObjectId text);
CREATE TABLE vw_Contact (ObjectId text, DisplayName text, DTMFAccessId text);
CREATE TABLE vw_Alias (Alias text, Object_GlobalUserObjectId text, Object_ContactObjectId text);
CREATE TABLE vw_DTMFAccessId (DTMFAccessId text, IDIndex smallint, PartitionObjectId text, Parent_ContactObjectId text,
                              Parent_DistributionListObjectId text, Parent_GlobalUserObjectId text, Parent_HandlerObjectId text,
                              Parent_LocationObjectId text, Parent_SubscriberObjectId text);
CREATE TABLE vw_Conversation (ConversationName text);
CREATE TABLE vw_MailboxStoreMap (MailDatabase text);
CREATE TABLE vw_Message (MessageObjectId text PRIMARY KEY, RecipientObjectId text, RecipientAlias text, SenderSmtpAddress text,
                         Subject text, AttachmentCount int, ArrivalTime timestamp, Private smallint, Read smallint,
                         Urgent smallint, Secure smallint, CallerAni text, Rfc822MessageId text);
CREATE TABLE vw_MessageAttachment (MessageObjectId text, AttachmentNumber int, Data bytea);

-- allocates a new stream file name and records it
CREATE FUNCTION csp_allocatevoicefile(pAuditAlias text, pAuditComponent text) RETURNS text LANGUAGE sql AS $$
    INSERT INTO vw_StreamFile (FileName, AuditAlias, AuditComponent)
    VALUES (gen_random_uuid()::text || '.wav', pAuditAlias, pAuditComponent) RETURNING FileName
$$;

INSERT INTO vw_Configuration VALUES ('System.Version', '12.5.1.11900-12'),
                                    ('System.API.CumiAccessSecureMessageAttachments', '1');
INSERT INTO vw_Role VALUES ('role-greetadmin', 'Greeting Administrator'), ('role-delegate', 'Mailbox Access Delegate Account');
INSERT INTO vw_Policy VALUES ('archiveadmin', 'role-delegate');
INSERT INTO vw_MailboxStoreMap VALUES ('UnityMbxDb1');
INSERT INTO vw_Conversation VALUES ('SubSignIn'), ('AD'), ('PHTransfer'), ('PHGreeting'), ('PHInterview');

INSERT INTO vw_GlobalUser VALUES ('user-1', 'jsmith', 'John Smith', '1001', 'part-1', 'loc-1', 0);
INSERT INTO vw_Subscriber VALUES ('user-1', 'ch-1', 'jsmith', 'John', 'Smith', 'John Smith', '1001', 'part-1', 'loc-1', 0);
INSERT INTO vw_Alias VALUES ('jsmith', 'user-1', NULL), ('jdoe', NULL, 'contact-1');
INSERT INTO vw_CallHandler VALUES ('ch-1', 'John Smith', NULL, 'part-1', 'user-1', 1, 0, 'loc-1'),
                                  ('ch-2', 'Opening Greeting', '1000', 'part-1', NULL, 0, 0, 'loc-1');
INSERT INTO vw_InterviewHandler VALUES ('ih-1', 'Customer Survey', '1002', 'part-1');
INSERT INTO vw_DirectoryHandler VALUES ('dh-1', 'System Directory Handler', '1003', 'part-1');
INSERT INTO vw_Handler VALUES ('ch-1', 3), ('ch-2', 3), ('ih-1', 5), ('dh-1', 6);
INSERT INTO vw_DistributionList VALUES ('dl-1', 'allvoicemailusers', 'All Voice Mail Users', '1004', 'part-1', 'loc-1');
INSERT INTO vw_Contact VALUES ('contact-1', 'Jane Doe', '1005');
INSERT INTO vw_AlternateContactNumber VALUES ('menu-1', '5551234');
INSERT INTO vw_DTMFAccessId (DTMFAccessId, IDIndex, PartitionObjectId, Parent_GlobalUserObjectId) VALUES ('1001', 0, 'part-1', 'user-1');
INSERT INTO vw_DTMFAccessId (DTMFAccessId, IDIndex, PartitionObjectId, Parent_HandlerObjectId) VALUES ('1000', 0, 'part-1', 'ch-2'),
                                                                                                    ('1002', 0, 'part-1', 'ih-1'),
                                                                                                    ('1003', 0, 'part-1', 'dh-1');
INSERT INTO vw_DTMFAccessId (DTMFAccessId, IDIndex, PartitionObjectId, Parent_DistributionListObjectId) VALUES ('1004', 0, 'part-1', 'dl-1');
INSERT INTO vw_DTMFAccessId (DTMFAccessId, IDIndex, PartitionObjectId, Parent_ContactObjectId) VALUES ('1005', 0, 'part-1', 'contact-1');

INSERT INTO vw_Message VALUES
    ('msg-1', 'user-1', 'jsmith', 'caller@example.com', 'Voice message from 5550101', 1, '2026-11-02 09:15:00', 0, 0, 0, 0, '5550101', 'msg-1@unity.example.com'),
    ('msg-2', 'user-1', 'jsmith', 'manager@example.com', 'Urgent: call me back', 1, '2026-11-03 14:40:00', 1, 1, 1, 1, '5550102', 'msg-2@unity.example.com');
INSERT INTO vw_MessageAttachment VALUES
    ('msg-1', 0, '\x524946467400000057415645666d74201000000001000100401f0000401f000001000800646174615000000080a1bfd6e2e2d7c2a48361422b1e1c263b58799bbad2e0e3dac6aa8967472f1f1c2437527395b5cfdfe3dccbb08f6d4d32211c21324d6d8fb0cbdce3dfcfb595735237241c1f2f476789aac6dae3e0d2'),
    ('msg-2', 0, '\x524946467400000057415645666d74201000000001000100401f0000401f000001000800646174615000000080bfe2d7a4612b1c3b79bae0daaa672f1c3773b5dfdcb06d321c326db0dcdfb573371c2f67aadae0ba793b1c2b61a4d7e2bf7f401d285b9ed4e3c486451f255598d0e3c88c4a20234f92cde4cd924f23');
