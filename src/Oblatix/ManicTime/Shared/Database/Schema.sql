CREATE TABLE IF NOT EXISTS [User] (
    UserId INTEGER PRIMARY KEY AUTOINCREMENT,
    UserType TEXT NOT NULL,
    UserKey TEXT NOT NULL,
    Username TEXT,
    DisplayName TEXT,
    Deleted INTEGER NOT NULL DEFAULT 0,
    Password TEXT,
    Token TEXT,
    CookieSecret TEXT,
    PasswordResetSecret TEXT,
    PasswordResetDate TEXT,
    MailError TEXT,
    PrimaryTeamId INTEGER,
    Archived INTEGER NOT NULL DEFAULT 0,
    Disabled INTEGER NOT NULL DEFAULT 0,
    AdministratedBy TEXT,
    LockSecret TEXT
);

CREATE TABLE IF NOT EXISTS [Setting] (
    Setting TEXT NOT NULL,
    UserId INTEGER NOT NULL,
    SerializedValue TEXT,
    PRIMARY KEY (Setting, UserId)
);

CREATE TABLE IF NOT EXISTS [CustomSetting] (
    Setting TEXT NOT NULL,
    UserId INTEGER NOT NULL,
    SerializedValue TEXT,
    PRIMARY KEY (Setting, UserId)
);

CREATE TABLE IF NOT EXISTS AdvancedUsers (
    UserId INTEGER NOT NULL,
    NestedUserId INTEGER NOT NULL,
    PRIMARY KEY (UserId, NestedUserId)
);

CREATE TABLE IF NOT EXISTS GroupUsers (
    UserId INTEGER NOT NULL,
    NestedUserId INTEGER NOT NULL,
    PRIMARY KEY (UserId, NestedUserId)
);

CREATE TABLE IF NOT EXISTS Document (
    Type TEXT NOT NULL,
    Id TEXT NOT NULL,
    Json TEXT NOT NULL,
    UpdatedUtcTime TEXT NOT NULL,
    PRIMARY KEY (Type, Id)
);
