#!/usr/bin/env bash
# Starts MariaDB and PostgreSQL on 127.0.0.1 for the SQL connector tests, each with a database
# "backend" owned by the user "backend" (password "backend"). Safe to run again.
set -euo pipefail
if ! mysql --protocol=tcp -h127.0.0.1 -P3306 -ubackend -pbackend -e "select 1" backend >/dev/null 2>&1; then
  service mariadb start >/dev/null
  mysql -uroot -e "CREATE DATABASE IF NOT EXISTS backend; CREATE USER IF NOT EXISTS 'backend'@'%' IDENTIFIED BY 'backend'; CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend'; GRANT ALL ON backend.* TO 'backend'@'%'; GRANT ALL ON backend.* TO 'backend'@'localhost'; FLUSH PRIVILEGES;"
fi
if ! PGPASSWORD=backend psql -h 127.0.0.1 -U backend -d backend -c "select 1" >/dev/null 2>&1; then
  service postgresql start >/dev/null
  for i in $(seq 1 30); do runuser -u postgres -- psql -c "select 1" >/dev/null 2>&1 && break; sleep 1; done
  runuser -u postgres -- psql -q -c "DO \$\$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname='backend') THEN CREATE ROLE backend LOGIN PASSWORD 'backend'; END IF; END\$\$;"
  runuser -u postgres -- psql -tAc "SELECT 1 FROM pg_database WHERE datname='backend'" | grep -q 1 || runuser -u postgres -- createdb -O backend backend
fi
