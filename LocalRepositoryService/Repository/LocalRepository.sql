-- The LocalRepository database on SQL Server: the tables that the LINQ to SQL entities of LocalRepositoryService
-- (dbo.Wsdl) and of the console map, and spBootstrapQuery that BootstrapService calls. The seed rows of
-- AuthoringTypes and ProtectionLevels are in ManageableServicesConsole/Data/LocalRepository.xml.
CREATE TABLE dbo.AuthoringTypes (
    id tinyint NOT NULL PRIMARY KEY,
    authoringType ntext NOT NULL
);
CREATE TABLE dbo.ProtectionLevels (
    id tinyint NOT NULL PRIMARY KEY,
    protectionLevel varchar(32) NOT NULL
);
CREATE TABLE dbo.Applications (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    hostName varchar(128) NOT NULL,
    version varchar(24) NOT NULL,
    createdDT datetime NOT NULL,
    updatedDT datetime NULL,
    applicationName varchar(128) NOT NULL,
    machineName varchar(64) NOT NULL,
    assemblyNames varchar(512) NOT NULL,
    description varchar(512) NOT NULL,
    package varbinary(max) NULL,
    iisHosting bit NOT NULL,
    config xml NULL
);
CREATE TABLE dbo.AppDomains (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    name varchar(128) NOT NULL,
    version varchar(24) NOT NULL,
    logMalformedMessages bit NOT NULL,
    logMessagesAtServiceLevel bit NOT NULL,
    logMessagesAtTransportLevel bit NOT NULL,
    traceLevel varchar(32) NOT NULL,
    description varchar(512) NULL,
    createdDT datetime NOT NULL,
    updatedDT datetime NULL
);
CREATE TABLE dbo.Services (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    name varchar(128) NULL,
    topic varchar(128) NULL,
    version varchar(24) NULL,
    baseAddresses varchar(256) NULL,
    config xml NULL,
    xoml xml NULL,
    rules xml NULL,
    wsdl xml NULL,
    xslt xml NULL,
    description varchar(512) NULL,
    authoring tinyint NOT NULL REFERENCES dbo.AuthoringTypes (id),
    isTemplate bit NOT NULL,
    createdDT datetime NOT NULL,
    updatedDT datetime NULL
);
CREATE TABLE dbo.GroupOfDomains (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    applicationId uniqueidentifier NULL REFERENCES dbo.Applications (id),
    domainId uniqueidentifier NULL REFERENCES dbo.AppDomains (id),
    priority tinyint NOT NULL
);
CREATE TABLE dbo.GroupOfServices (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    appDomainId uniqueidentifier NULL REFERENCES dbo.AppDomains (id),
    serviceId uniqueidentifier NULL REFERENCES dbo.Services (id),
    priority tinyint NOT NULL
);
CREATE TABLE dbo.Policies (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    policy xml NOT NULL,
    createdDT datetime NOT NULL,
    description varchar(512) NULL
);
CREATE TABLE dbo.Endpoints (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    policyId uniqueidentifier NULL REFERENCES dbo.Policies (id)
);
CREATE TABLE dbo.Operations (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    policyId uniqueidentifier NULL REFERENCES dbo.Policies (id)
);
CREATE TABLE dbo.GroupOfEndpoints (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    serviceId uniqueidentifier NULL REFERENCES dbo.Services (id),
    endpointId uniqueidentifier NULL REFERENCES dbo.Endpoints (id),
    isClient bit NOT NULL
);
CREATE TABLE dbo.Schemas (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    namespace varchar(128) NOT NULL,
    prefix varchar(16) NULL,
    [schema] xml NULL,
    description varchar(512) NULL,
    createdDT datetime NOT NULL,
    sourceUrl varchar(256) NULL
);
CREATE TABLE dbo.Messages (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    name varchar(256) NOT NULL,
    version varchar(24) NOT NULL,
    action varchar(256) NOT NULL,
    isTyped bit NOT NULL,
    direction bit NOT NULL,
    typeFullName varchar(256) NULL,
    protectionLevel tinyint NOT NULL REFERENCES dbo.ProtectionLevels (id),
    schemaId uniqueidentifier NULL REFERENCES dbo.Schemas (id),
    description varchar(512) NOT NULL,
    createdDT datetime NOT NULL,
    updatedDT datetime NULL,
    sourceUrl varchar(256) NULL,
    schemaType varchar(256) NOT NULL,
    headers xml NULL,
    body xml NULL
);
CREATE TABLE dbo.Wsdl (
    id uniqueidentifier NOT NULL PRIMARY KEY,
    name varchar(512) NOT NULL,
    topic varchar(128) NOT NULL,
    version varchar(24) NOT NULL,
    createdDT datetime NOT NULL,
    metadata xml NOT NULL,
    description varchar(512) NULL,
    contractId uniqueidentifier NULL,
    tag varchar(2048) NULL
);
GO

-- For a host name, the services of the application domains of the host's applications, in the domains' and then
-- the services' priority: app domain name, service name, topic, version, base addresses (text, never null), then
-- config, xoml, rules, wsdl, xslt (xml), the order in which BootstrapService reads them.
CREATE PROCEDURE dbo.spBootstrapQuery
    @HostName varchar(128)
AS
    SELECT d.name, ISNULL(s.name, ''), ISNULL(s.topic, ''), ISNULL(s.version, ''), ISNULL(s.baseAddresses, ''),
           s.config, s.xoml, s.rules, s.wsdl, s.xslt
    FROM dbo.Applications a
    JOIN dbo.GroupOfDomains gd ON gd.applicationId = a.id
    JOIN dbo.AppDomains d ON d.id = gd.domainId
    JOIN dbo.GroupOfServices gs ON gs.appDomainId = d.id
    JOIN dbo.Services s ON s.id = gs.serviceId
    WHERE a.hostName = @HostName
    ORDER BY gd.priority, gs.priority;
GO

