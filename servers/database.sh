#!/bin/sh
# Starts MariaDB directly (no service scripts) and creates the EvleMex licensed users database.
set -e
cd "$(dirname "$0")/.."
printf '[mysqld]\nold_mode=NO_NULL_COLLATION_IDS\n' > /etc/mysql/mariadb.conf.d/90-evlemex.cnf
if ! mysqladmin ping > /dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql /run/mysqld
    mysqld_safe > /dev/null 2>&1 &
    until mysqladmin ping > /dev/null 2>&1; do sleep 1; done
fi
mysql < src/C-Sharp/evlemexserverEntities/evlemexserver.sql
