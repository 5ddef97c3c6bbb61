// LocalMoney page script (plain JS, no library). Defines window.lorsaLio.localMoney.
// The core comes first: requests, status handling, popups, forms, action attributes, date fields,
// settings. The sections after it (row editors, register, other views) reuse `lorsaLio.localMoney`.
(function () {
    'use strict';
    var root = window.lorsaLio = window.lorsaLio || {};
    var lm = root.localMoney = root.localMoney || {};

    // Area numbers of the status JSON mapped to the URL that renders that content view.
    var areaUrls = { 3: '/transactions', 4: '/payments', 5: '/recipients', 6: '/categories', 7: '/importrules' };
    var popups = {};
    var popupCount = 0;
    var lastHasDocument = null;
    var noticeOpen = false;
    var welcomeId = null;
    var lastModel = null;

    // ---- Requests ----------------------------------------------------------------------------

    /** GET url, or POST it with `data` (FormData, URLSearchParams or a plain object) form-encoded. */
    lm.request = function (url, data) {
        if (data && !(data instanceof FormData) && !(data instanceof URLSearchParams)) {
            data = new URLSearchParams(data);
        }
        return fetch(url, { method: data ? 'POST' : 'GET', body: data, credentials: 'same-origin' });
    };

    /** Adds popupId to a URL (with ? or &). */
    lm.withPopupId = function (url, popupId) {
        return url + (url.indexOf('?') < 0 ? '?' : '&') + 'popupId=' + encodeURIComponent(popupId);
    };

    /** Puts HTML into an element and runs its inline scripts. */
    lm.setHtml = function (element, html) {
        element.innerHTML = html;
        element.querySelectorAll('script').forEach(function (old) {
            var script = document.createElement('script');
            script.textContent = old.textContent;
            old.replaceWith(script);
        });
    };

    /** GETs url and puts the HTML into the container (default #content); a failed request empties it. Resolves response.ok. */
    lm.load = function (url, container) {
        container = container || document.getElementById('content');
        return lm.request(url).then(function (response) {
            return response.text().then(function (html) {
                lm.setHtml(container, response.ok ? html : '');
                return response.ok;
            });
        });
    };

    // ---- Status ------------------------------------------------------------------------------

    /** Handles a StatusViewModel from the event stream or an action reply: bar, areas, popups. */
    lm.handleStatus = function (model) {
        if (!model) return;
        var status = model.status || {};
        showStatus(model);
        var areas = status.areasToRefresh || [];
        if (areas.indexOf(0) >= 0) {
            location.reload();
            return;
        }
        if (areas.indexOf(1) >= 0) {
            lm.refreshArea(1);
        } else {
            areas.forEach(lm.refreshArea);
        }
        if (model.popupUrl) lm.popup.open(model.popupUrl);
        if (model.pendingNotice && !noticeOpen) {
            noticeOpen = true;
            lm.popup.open('/notice').then(function () { noticeOpen = false; });
        }
        if (model.hasDocument === false && lastHasDocument !== false && !welcomeId) {
            lm.popup.open('/documents/welcome', function (id) { welcomeId = id; })
                .then(function () { welcomeId = null; });
        } else if (model.hasDocument && welcomeId) {
            lm.popup.close(welcomeId);
        }
        if (typeof model.hasDocument === 'boolean') lastHasDocument = model.hasDocument;
    };

    function showStatus(model) {
        lastModel = model;
        var bar = document.getElementById('statusBar');
        if (!bar || !model) return;
        var status = model.status || {};
        var type = status.type ? status.type.toLowerCase() : '';
        bar.className = 'statusBar' + (type ? ' statusBar--' + type : '');
        bar.querySelector('.statusBar__message').textContent = status.caption || '';
        var progress = bar.querySelector('.statusBar__progress');
        progress.hidden = type !== 'progress';
        progress.value = status.progressPercent || 0;
        bar.querySelector('.statusBar__dismiss').hidden = !type || type === 'progress';
        bar.querySelector('.statusBar__count').textContent = model.showTransactionCount ? model.transactionCount : '';
    }

    /** Reloads one area by number: 1 body (nav and content), 2 main navigation, 3-7 a content view. */
    lm.refreshArea = function (area) {
        if (area === 1) {
            var body = document.getElementById('body');
            return lm.load('/layout/body', body).then(function () {
                showStatus(lastModel);
                loadCurrentView();
            });
        }
        if (area === 2) return lm.load('/mainnav', document.getElementById('mainNav')).then(markCurrentView);
        if (areaUrls[area]) {
            var content = document.getElementById('content');
            if (content) content.dataset.view = area;
            markCurrentView();
            return lm.load(areaUrls[area], content);
        }
    };

    function loadCurrentView() {
        var content = document.getElementById('content');
        if (content) lm.refreshArea(areaUrls[content.dataset.view] ? Number(content.dataset.view) : 3);
    }

    function markCurrentView() {
        var content = document.getElementById('content');
        document.querySelectorAll('[data-view-area]').forEach(function (item) {
            item.setAttribute('aria-current', String(content && item.dataset.viewArea === content.dataset.view));
        });
    }

    // ---- Replies -----------------------------------------------------------------------------

    /**
     * Handles a reply to an action or form post. JSON status: processed, and a 2xx closes the
     * popup; HTML: replaces the popup content (or `target`); 204: closes the popup.
     * Resolves { response, json, html }.
     */
    lm.handleReply = function (response, popupId, target) {
        var type = response.headers.get('Content-Type') || '';
        if (response.status === 204) {
            if (popupId) lm.popup.close(popupId, 'ok');
            return Promise.resolve({ response: response });
        }
        if (type.indexOf('json') >= 0) {
            return response.json().then(function (json) {
                if (json && 'hasDocument' in json) lm.handleStatus(json);
                if (response.ok && popupId) lm.popup.close(popupId, 'ok');
                return { response: response, json: json };
            });
        }
        return response.text().then(function (html) {
            var element = target || (popupId && popups[popupId] && popups[popupId].body);
            if (type.indexOf('html') >= 0 && element && html) {
                lm.setHtml(element, html);
                if (popupId) initPopupContent(popupId);
            }
            return { response: response, html: html };
        });
    };

    // ---- Popups ------------------------------------------------------------------------------

    lm.popup = {};

    /**
     * Opens url as a modal popup (popupId added to the query). Resolves with the choice value it
     * was closed with ('cancel' on cancel/Escape). `onId` receives the new popup's id at once.
     */
    lm.popup.open = function (url, onId) {
        var id = 'popup' + (++popupCount);
        var overlay = document.createElement('div');
        overlay.className = 'popup';
        overlay.id = id;
        overlay.tabIndex = -1;
        overlay.innerHTML = '<div class="popup__box" role="dialog" aria-modal="true">' +
            '<h2 class="popup__title"></h2><div class="popup__body"></div></div>';
        var entry = { element: overlay, body: overlay.querySelector('.popup__body') };
        var promise = new Promise(function (resolve) { entry.resolve = resolve; });
        popups[id] = entry;
        if (onId) onId(id);
        lm.request(lm.withPopupId(url, id)).then(function (response) {
            return response.text().then(function (html) {
                if (!popups[id]) return;
                if (!response.ok) {
                    lm.popup.close(id, null);
                    return;
                }
                document.getElementById('popups').appendChild(overlay);
                lm.setHtml(entry.body, html);
                initPopupContent(id);
            });
        }).catch(function () { lm.popup.close(id, null); });
        return promise;
    };

    function initPopupContent(id) {
        var entry = popups[id];
        var titled = entry.body.querySelector('[data-popup-title]');
        entry.element.querySelector('.popup__title').textContent = titled ? titled.getAttribute('data-popup-title') : '';
        var focusHolder = entry.body.querySelector('[data-initial-focus]');
        var focus = entry.body.querySelector('.input--invalid')
            || focusHolder && entry.body.querySelector(focusHolder.getAttribute('data-initial-focus'));
        (focus || entry.body.querySelector('input:not([type=hidden]), select, textarea, button')
            || entry.element).focus();
    }

    /** Returns the element of an open popup, or null. */
    lm.popup.get = function (popupId) {
        return popups[popupId] ? popups[popupId].element : null;
    };

    /** Closes a popup at once and resolves its promise with value. */
    lm.popup.close = function (popupId, value) {
        var entry = popups[popupId];
        if (!entry) return;
        delete popups[popupId];
        entry.element.remove();
        entry.resolve(value);
        var top = topPopupId();
        if (top) popups[top].element.focus();
    };

    /** Closes a popup as cancelled, asking first when it holds unsaved input. */
    lm.popup.cancel = function (popupId) {
        var entry = popups[popupId];
        if (!entry) return Promise.resolve(false);
        var ask = lm.form.isDirty(entry.body) ? lm.form.confirmDiscard() : Promise.resolve(true);
        return ask.then(function (discard) {
            if (discard) lm.popup.close(popupId, 'cancel');
            return discard;
        });
    };

    function topPopupId() {
        var ids = Object.keys(popups).filter(function (id) { return popups[id].element.isConnected; });
        return ids.length ? ids[ids.length - 1] : null;
    }

    function popupIdOf(element) {
        var popup = element.closest('.popup');
        return popup ? popup.id : null;
    }

    // ---- Forms -------------------------------------------------------------------------------

    lm.form = {};

    /** Posts a form (form-encoded) with the pressed button's name/value and handles the reply. */
    lm.form.submit = function (form, submitter) {
        var data = new FormData(form);
        if (submitter && submitter.name) data.append(submitter.name, submitter.value);
        var popupId = popupIdOf(form);
        return lm.request(form.getAttribute('action') || location.pathname, data).then(function (response) {
            return lm.handleReply(response, popupId, popupId ? null : form.parentElement);
        }).then(function (reply) {
            // A form sent back with an error still holds the unsaved input.
            var element = popupId ? lm.popup.get(popupId) : form.parentElement;
            if (reply.html && element && element.querySelector('.dialogForm__error, .input--invalid')) {
                lm.form.markDirty(element.querySelector('form'));
            }
            return reply;
        });
    };

    /** Marks a form dirty and enables its disabled submit buttons. */
    lm.form.markDirty = function (form) {
        if (!form || form.dataset.dirty) return;
        form.dataset.dirty = 'true';
        form.querySelectorAll('button[type=submit][disabled]').forEach(function (button) { button.disabled = false; });
    };

    /** True when the element holds (or is) a dirty form. */
    lm.form.isDirty = function (element) {
        return !!element && (element.matches('[data-dirty]') || !!element.querySelector('[data-dirty]'));
    };

    /** Asks whether to discard unsaved input. Resolves true for "discard". */
    lm.form.confirmDiscard = function () {
        return lm.popup.open('/content/dirtyconfirmationdialog').then(function (value) { return value === 'discard'; });
    };

    /** Each button[value] of the form closes the popup with its value (choice dialogs). */
    lm.form.bindChoice = function (formId, popupId) {
        var form = (lm.popup.get(popupId) || document).querySelector('#' + formId);
        form.addEventListener('submit', function (event) { event.preventDefault(); });
        form.querySelectorAll('button[value]').forEach(function (button) {
            button.addEventListener('click', function (event) {
                event.preventDefault();
                event.stopPropagation();
                lm.popup.close(popupId, button.value);
            });
        });
    };

    // Every form is posted by script (the web view never navigates); a view that handles its own
    // form calls stopPropagation in its submit listener.
    document.addEventListener('submit', function (event) {
        var form = event.target;
        event.preventDefault();
        if ((form.getAttribute('method') || 'get').toLowerCase() === 'post') lm.form.submit(form, event.submitter);
    });

    function onEdit(event) {
        var target = event.target;
        if (event.isTrusted && target.dataset && target.dataset.iso) delete target.dataset.iso;
        if (!target.form || target.closest('[data-dirty-ignore]')) return;
        lm.form.markDirty(target.form);
    }
    document.addEventListener('input', onEdit);
    document.addEventListener('change', onEdit);

    // ---- Action attributes, cancel, links, Escape ---------------------------------------------
    // data-post="/url" POSTs and hands the reply to handleReply; data-get does the same by GET;
    // data-popup="/url" opens a popup; data-load="/url" loads HTML into #content.
    // Outside a popup, a dirty form in #content is confirmed first. External links go through
    // /help/openwebsite; .button--cancel in a popup cancels it (with the dirty check).

    document.addEventListener('click', function (event) {
        var target = event.target;
        var link = target.closest('a[href^="http"]');
        if (link) {
            event.preventDefault();
            lm.request('/help/openwebsite', { url: link.getAttribute('href') });
            return;
        }
        var cancel = target.closest('.button--cancel');
        if (cancel && popupIdOf(cancel)) {
            event.preventDefault();
            lm.popup.cancel(popupIdOf(cancel));
            return;
        }
        var action = target.closest('[data-post], [data-get], [data-popup], [data-load]');
        if (!action || action.disabled) return;
        event.preventDefault();
        var popupId = popupIdOf(action);
        var content = document.getElementById('content');
        var ask = !popupId && lm.form.isDirty(content) ? lm.form.confirmDiscard() : Promise.resolve(true);
        ask.then(function (go) {
            if (!go) return;
            if (action.dataset.popup) {
                lm.popup.open(action.dataset.popup);
            } else if (action.dataset.load) {
                lm.load(action.dataset.load, content);
            } else {
                lm.request(action.dataset.post || action.dataset.get, action.dataset.post ? {} : null).then(function (response) {
                    return lm.handleReply(response, null);
                });
            }
        });
    });

    document.addEventListener('keydown', function (event) {
        if (event.key !== 'Escape') return;
        var calendar = document.querySelector('.dateField .dateCalendar');
        if (calendar) {
            calendar.remove();
        } else if (topPopupId()) {
            lm.popup.cancel(topPopupId());
        } else {
            return;
        }
        event.preventDefault();
    });

    // ---- Date fields ---------------------------------------------------------------------------
    // Markup: <span class="dateField"><input ...><button type="button" class="dateField__button">
    // </span>. The button shows the compiled calendar (/calendar) under the input.

    /** Shows the calendar for a date input at `month` (ISO date, optional). */
    lm.dateField = function (input, month) {
        var field = input.closest('.dateField');
        var value = input.dataset.iso || (/^\d{4}-\d{2}-\d{2}$/.test(input.value) ? input.value : '');
        var query = '/calendar?selected=' + value + (month ? '&month=' + month : '');
        return lm.request(query).then(function (response) { return response.text(); }).then(function (html) {
            var old = field.querySelector('.dateCalendar');
            if (old) old.remove();
            field.insertAdjacentHTML('beforeend', html);
        });
    };

    document.addEventListener('click', function (event) {
        var field = event.target.closest('.dateField');
        document.querySelectorAll('.dateField .dateCalendar').forEach(function (calendar) {
            if (!field || !field.contains(calendar)) calendar.remove();
        });
        if (!field) return;
        var input = field.querySelector('input:not([type=hidden])');
        var button = event.target.closest('button');
        if (!button) return;
        if (button.classList.contains('dateField__button')) {
            if (field.querySelector('.dateCalendar')) field.querySelector('.dateCalendar').remove();
            else lm.dateField(input);
        } else if (button.dataset.month && button.closest('.dateCalendar')) {
            lm.dateField(input, button.dataset.month);
        } else if (button.dataset.date && button.closest('.dateCalendar')) {
            input.value = button.dataset.date;
            input.dataset.iso = button.dataset.date;
            input.dispatchEvent(new Event('input', { bubbles: true }));
            input.dispatchEvent(new Event('change', { bubbles: true }));
            field.querySelector('.dateCalendar').remove();
            input.focus();
        }
    });

    // ---- Settings ------------------------------------------------------------------------------

    lm.settings = {};

    /** Wires the settings form: tabs, currency rows (add/remove, renumbered), backup Browse. */
    lm.settings.bindForm = function (selector, popupId) {
        var form = (lm.popup.get(popupId) || document).querySelector(selector);
        var rows = form.querySelector('.settingsCurrencies__rows');

        function renumber() {
            rows.querySelectorAll('.settingsCurrencies__row').forEach(function (row, index) {
                row.querySelectorAll('[name^="Currencies["]').forEach(function (input) {
                    input.name = input.name.replace(/^Currencies\[[^\]]*\]/, 'Currencies[' + index + ']');
                });
                row.querySelectorAll('[id], [for]').forEach(function (element) {
                    ['id', 'for'].forEach(function (attribute) {
                        var value = element.getAttribute(attribute);
                        if (value) element.setAttribute(attribute, value.replace(/-\d+$/, '-' + index));
                    });
                });
            });
            lm.form.markDirty(form);
        }

        form.querySelectorAll('.tabs__tab').forEach(function (tab) {
            tab.addEventListener('click', function () {
                form.querySelectorAll('.tabs__tab').forEach(function (other) {
                    other.setAttribute('aria-selected', String(other === tab));
                });
                form.querySelectorAll('.tabs__panel').forEach(function (panel) {
                    panel.hidden = panel.dataset.tab !== tab.dataset.tab;
                });
                form.querySelector('input.settingsForm__tab').value = tab.dataset.tab;
            });
        });

        if (rows) form.querySelector('.settingsCurrencies__add').addEventListener('click', function () {
            var html = form.querySelector('.settingsCurrencies__template').innerHTML;
            rows.insertAdjacentHTML('beforeend', html.replace(/__index__/g, rows.children.length));
            renumber();
            rows.lastElementChild.querySelector('input:not([type=hidden])').focus();
        });

        if (rows) rows.addEventListener('click', function (event) {
            var remove = event.target.closest('.settingsCurrencies__remove');
            if (!remove) return;
            remove.closest('.settingsCurrencies__row').remove();
            renumber();
        });

        var browse = form.querySelector('.settingsBackup__browse');
        if (browse) browse.addEventListener('click', function () {
            var input = form.querySelector('input[name=BackupPath]');
            lm.request('/settings/browsebackuppath', { path: input.value }).then(function (response) {
                return response.json();
            }).then(function (json) {
                if (json && 'hasDocument' in json) lm.handleStatus(json);
                else if (json && json.value) {
                    input.value = json.value;
                    lm.form.markDirty(form);
                }
            });
        });
    };

    // ---- Start -------------------------------------------------------------------------------

    /** Starts the page: status stream, current view, and the document given on the command line. */
    lm.start = function (openDocumentUrl) {
        loadCurrentView();
        var events = new EventSource('/status/events');
        events.onmessage = function (event) { lm.handleStatus(JSON.parse(event.data)); };
        if (openDocumentUrl) {
            lm.request(openDocumentUrl).then(function (response) { return lm.handleReply(response, null); });
        }
        document.addEventListener('click', function (event) {
            if (!event.target.closest('.statusBar__dismiss')) return;
            lm.request('/status/dismiss').then(function (response) { return lm.handleReply(response, null); });
        });
    };
})();

// ---- Row editors -------------------------------------------------------------------------------
// One routine for every table whose rows swap into an editor row. Usage: the element around the
// rows (e.g. the <tbody>) carries data-row-editor="/base" (routes /base/editrow?id=, /base/row?id=,
// /base/save) and optionally data-edit-on="dblclick" (default click; a row with data-id="0" always
// opens on a click). Rows are <tr data-id="N">. The editor row the server returns holds named inputs
// (posted as form fields) and the buttons [data-row-save] and [data-row-cancel]; Enter saves, Escape
// cancels. A button [data-row-insert="url"] opens a new editor from url after its own row (or at the
// end of the rows when it sits outside them). Replies: a row swaps in (after saving a blank row with
// data-id="0", a fresh one from /base/row?id=0 goes to the same end); cancel removes an inserted row,
// or the row when /base/row answers 204/404; 400 with X-Row-Invalid-Field marks [name=Field] or
// [data-field=Field]; X-Register-Confirm asks (ConfirmPayee) and resubmits with CreatePayee=true; an
// unknown Category/SubCategory asks (Categories/ConfirmNewDialog), creates it
// (/categories/createfromentry) and resubmits; 409 focuses the editor named by X-Register-Edit-Id;
// X-Register-Refresh fires "lm:rowrefresh" (detail.id) on the rows' element, and every saved row
// fires "lm:rowsaved" (detail.blank for a saved blank row). By script: lm.rowEditor.edit(row[, url]),
// .insert(url, container, row, before), .save(row), .cancel(row), .parseRows(html).
(function () {
    'use strict';
    var lm = window.lorsaLio.localMoney;
    var editor = lm.rowEditor = {};

    /** Parses HTML holding <tr> elements. */
    editor.parseRows = function (html) {
        var template = document.createElement('template');
        template.innerHTML = html.trim();
        return Array.prototype.slice.call(template.content.querySelectorAll('tr'));
    };

    function containerOf(element) {
        return element.closest('[data-row-editor]');
    }

    function isEditor(row) {
        return !!row.querySelector('[data-row-save]');
    }

    function fields(row) {
        var data = new FormData();
        row.querySelectorAll('[name]').forEach(function (input) {
            if (input.disabled || ((input.type === 'checkbox' || input.type === 'radio') && !input.checked)) return;
            data.append(input.name, input.value);
        });
        return data;
    }

    function focusEditor(row, cellIndex) {
        var selector = 'input:not([type=hidden]), select, textarea';
        var cell = cellIndex >= 0 && row.cells[cellIndex];
        var input = (cell && cell.querySelector(selector)) || row.querySelector(selector);
        row.scrollIntoView({ block: 'nearest' });
        if (input) input.focus();
    }

    function conflict(container, response) {
        var id = response.headers.get('X-Register-Edit-Id');
        var open = id && container.querySelector('tr[data-id="' + id + '"]');
        if (open && isEditor(open)) focusEditor(open, -1);
    }

    // Closes another open editor first (a dirty one keeps the focus instead). Resolves true to go on.
    function closeOthers(container, row) {
        var open = Array.prototype.find.call(container.querySelectorAll('tr[data-id]'), function (other) {
            return other !== row && isEditor(other);
        });
        if (!open) return Promise.resolve(true);
        if (open.dataset.dirty) {
            focusEditor(open, -1);
            return Promise.resolve(false);
        }
        return editor.cancel(open);
    }

    /** Opens the editor for a row: GET url (default /base/editrow?id=) and swap it in. */
    editor.edit = function (row, url, cellIndex) {
        var container = containerOf(row);
        return closeOthers(container, row).then(function (go) {
            if (!go || !row.isConnected) return false;
            return lm.request(url || container.dataset.rowEditor + '/editrow?id=' + row.dataset.id).then(function (response) {
                if (response.status === 409) return conflict(container, response);
                if (!response.ok) return lm.handleReply(response, null, document.createElement('div'));
                return response.text().then(function (html) {
                    var opened = editor.parseRows(html)[0];
                    if (row.dataset.id === '0' && !row.dataset.inserted) opened.dataset.blank = 'true';
                    if (row.dataset.inserted) opened.dataset.inserted = 'true';
                    row.replaceWith(opened);
                    focusEditor(opened, cellIndex);
                    opened.dispatchEvent(new CustomEvent('lm:editrow', { bubbles: true }));
                    return true;
                });
            });
        });
    };

    /** Opens a new editor from url next to `row` (before it when `before`), or at the end of `container`. */
    editor.insert = function (url, container, row, before) {
        var slot = document.createElement('tr');
        slot.dataset.id = '0';
        slot.dataset.inserted = 'true';
        if (row) row.parentElement.insertBefore(slot, before ? row : row.nextSibling);
        else (container.tBodies ? container.tBodies[0] : container).appendChild(slot);
        return editor.edit(slot, url).then(function (opened) {
            if (slot.isConnected) slot.remove();
            return opened;
        });
    };

    /** Closes an editor (asking first when it holds changes) and puts the plain row back. */
    editor.cancel = function (row) {
        var container = containerOf(row);
        var ask = row.dataset.dirty ? lm.form.confirmDiscard() : Promise.resolve(true);
        return ask.then(function (discard) {
            if (!discard) return false;
            if (row.dataset.inserted) {
                row.remove();
                return true;
            }
            return lm.request(container.dataset.rowEditor + '/row?id=' + row.dataset.id).then(function (response) {
                if (!response.ok || response.status === 204) {
                    row.remove();
                    return true;
                }
                return response.text().then(function (html) {
                    row.replaceWith(editor.parseRows(html)[0]);
                    return true;
                });
            });
        });
    };

    function markInvalid(row, field) {
        row.querySelectorAll('.input--invalid').forEach(function (input) { input.classList.remove('input--invalid'); });
        var inputs = field ? row.querySelectorAll('[name="' + field + '"], [data-field="' + field + '"]') : [];
        inputs.forEach(function (input) { input.classList.add('input--invalid'); });
        if (inputs.length) inputs[0].focus();
    }

    // An unknown (sub)category typed in a category row: ask, create it, then resolve true to resubmit.
    editor.confirmCategory = confirmCategory;
    function confirmCategory(row, field) {
        var kind = row.querySelector('[name=CategoryKind]');
        var input = row.querySelector('[name="' + field + '"]');
        if ((field !== 'Category' && field !== 'SubCategory') || (kind && kind.value !== 'category') || !input || !input.value.trim()) {
            return Promise.resolve(false);
        }
        var parent = field === 'SubCategory' ? row.querySelector('[name=Category]').value.trim() : '';
        var url = '/categories/confirmnewdialog?name=' + encodeURIComponent(input.value.trim()) + '&parent=' + encodeURIComponent(parent);
        return lm.popup.open(url).then(function (choice) {
            if (choice !== 'sub' && choice !== 'expenditure' && choice !== 'revenue') return false;
            var data = { Name: input.value.trim(), ParentName: parent, IsRevenue: choice === 'revenue' };
            return lm.request('/categories/createfromentry', data).then(function (response) {
                if (!response.ok) return lm.handleReply(response, null).then(function () { return false; });
                return response.json().then(function (created) {
                    input.value = created.name;
                    return true;
                });
            });
        });
    }

    /** Posts an editor's fields (plus `extra`) to /base/save and handles every reply. */
    editor.save = function (row, extra) {
        var container = containerOf(row);
        if (row.dataset.busy) return Promise.resolve(false);
        row.dataset.busy = 'true';
        var data = fields(row);
        Object.keys(extra || {}).forEach(function (name) { data.set(name, extra[name]); });
        var atStart = !row.previousElementSibling;
        return lm.request(container.dataset.rowEditor + '/save', data).then(function (response) {
            delete row.dataset.busy;
            var confirmField = response.headers.get('X-Register-Confirm');
            if (confirmField) {
                var value = (row.querySelector('[name="' + confirmField + '"]') || {}).value || '';
                return lm.popup.open('/transactions/confirmpayee?name=' + encodeURIComponent(value)).then(function (choice) {
                    if (choice === 'yes') return editor.save(row, Object.assign({}, extra, { CreatePayee: 'true' }));
                    markInvalid(row, confirmField);
                    return false;
                });
            }
            if (response.status === 409) return conflict(container, response);
            if (!response.ok) {
                var field = response.headers.get('X-Row-Invalid-Field');
                return lm.handleReply(response, null, document.createElement('div')).then(function () {
                    if (!response.headers.get('X-Row-Invalid')) return false;
                    markInvalid(row, field);
                    return confirmCategory(row, field).then(function (created) {
                        return created ? editor.save(row, extra) : false;
                    });
                });
            }
            var refresh = response.headers.get('X-Register-Refresh');
            return response.text().then(function (html) {
                var saved = editor.parseRows(html)[0];
                row.replaceWith(saved);
                saved.dispatchEvent(new CustomEvent('lm:rowsaved', { bubbles: true, detail: { blank: !!row.dataset.blank } }));
                if (refresh) {
                    container.dispatchEvent(new CustomEvent('lm:rowrefresh', { bubbles: true, detail: { id: refresh } }));
                } else if (row.dataset.blank) {
                    lm.request(container.dataset.rowEditor + '/row?id=0').then(function (reply) { return reply.text(); }).then(function (blankHtml) {
                        var blank = editor.parseRows(blankHtml)[0];
                        saved.parentElement.insertBefore(blank, atStart ? saved : null);
                    });
                }
                return true;
            });
        });
    };

    function onRowEvent(event) {
        var row = event.target.closest('tr[data-id]');
        var container = row && containerOf(row);
        if (!container || isEditor(row) || event.target.closest('button, a, input, select, textarea')) return;
        if (event.type === (container.dataset.editOn || 'click') || (event.type === 'click' && row.dataset.id === '0')) {
            var cell = event.target.closest('td, th');
            editor.edit(row, null, cell ? cell.cellIndex : -1);
        }
    }
    document.addEventListener('click', onRowEvent);
    document.addEventListener('dblclick', onRowEvent);

    document.addEventListener('click', function (event) {
        var button = event.target.closest('[data-row-save], [data-row-cancel], [data-row-insert]');
        if (!button) return;
        var row = button.closest('tr');
        if (button.dataset.rowInsert !== undefined) {
            var container = containerOf(button) || (function (element) {
                while (element && !element.querySelector('[data-row-editor]')) element = element.parentElement;
                return element && element.querySelector('[data-row-editor]');
            })(button);
            editor.insert(button.dataset.rowInsert, container, row && containerOf(row) ? row : null, false);
        } else if (button.dataset.rowSave !== undefined) {
            editor.save(row);
        } else {
            editor.cancel(row);
        }
    });

    document.addEventListener('keydown', function (event) {
        var row = event.target.closest && event.target.closest('tr[data-id]');
        if (!row || !containerOf(row) || !isEditor(row) || row.querySelector('.dateCalendar')) return;
        if (event.key === 'Enter' && event.target.tagName !== 'TEXTAREA' && event.target.tagName !== 'BUTTON') {
            event.preventDefault();
            editor.save(row);
        } else if (event.key === 'Escape') {
            event.preventDefault();
            editor.cancel(row);
        }
    });

    function onInput(event) {
        var row = event.target.closest && event.target.closest('tr[data-id]');
        if (row && containerOf(row) && isEditor(row)) row.dataset.dirty = 'true';
    }
    document.addEventListener('input', onInput);
    document.addEventListener('change', onInput);
})();

// ---- Register --------------------------------------------------------------------------------
// Infinite loading both ways, row selection and the context menu, column filters, sort,
// the category kind and lists of category inputs, the splits dialog and the import-rule button.
(function () {
    'use strict';
    var lm = window.lorsaLio.localMoney;
    var register = lm.register = {};
    var splitsEditor = null;

    function savedRows(table) {
        return table.querySelectorAll('.register__rows tr[data-id]:not([data-id="0"]):not([data-id="-1"])');
    }

    function replaceTable(table, html) {
        lm.setHtml(table.parentElement, html);
    }

    /** Called by the Table view: DateAscending opens at the bottom, where the newest rows are. */
    register.init = function () {
        document.querySelectorAll('.register:not([data-ready])').forEach(function (table) {
            table.dataset.ready = 'true';
            var scroll = table.querySelector('.register__scroll');
            if (table.dataset.ascending === 'true') scroll.scrollTop = scroll.scrollHeight;
            table.addEventListener('lm:rowrefresh', function (event) { register.refresh(table, event.detail.id); });
        });
    };

    // Balances change with every saved row: reload the account selectors.
    document.addEventListener('lm:rowsaved', function (event) {
        var table = event.target.closest('.register');
        if (table && event.detail.blank) table.dataset.total = Number(table.dataset.total) + 1;
        var selectors = table && document.querySelector('.accountSelectors');
        if (!selectors) return;
        lm.request('/transactions/accountselectors').then(function (response) { return response.text(); }).then(function (html) {
            selectors.outerHTML = html;
        });
    });

    /** Reloads the register window around a row (after a save that moved it or changed balances). */
    register.refresh = function (table, id) {
        var url = '/transactions?skip=' + table.dataset.skipped + '&take=' + (savedRows(table).length + 1) + '&focusID=' + id;
        return lm.load(url).then(function () {
            var row = document.querySelector('.register__rows tr[data-id="' + id + '"]');
            if (!row) return;
            row.classList.add('register__row--selected');
            row.scrollIntoView({ block: 'center' });
        });
    };

    // Infinite loading: DateDescending grows downward from skip 0; DateAscending grows upward.
    function loadMore(scroll) {
        var table = scroll.closest('.register');
        if (table.dataset.loading) return;
        var skipped = Number(table.dataset.skipped), take = Number(table.dataset.take);
        var loaded = savedRows(table).length, total = Number(table.dataset.total);
        var ascending = table.dataset.ascending === 'true';
        var url;
        if (!ascending && scroll.scrollTop + scroll.clientHeight > scroll.scrollHeight - 400 && skipped + loaded < total) {
            url = '/transactions/infinityload?skip=' + (skipped + loaded) + '&take=' + take;
        } else if (ascending && scroll.scrollTop < 400 && skipped > 0) {
            var skip = Math.max(0, skipped - take);
            url = '/transactions/infinityload?skip=' + skip + '&take=' + (skipped - skip);
        } else {
            return;
        }
        table.dataset.loading = 'true';
        lm.request(url).then(function (response) { return response.text(); }).then(function (html) {
            delete table.dataset.loading;
            var rows = lm.rowEditor.parseRows(html), body = table.querySelector('.register__rows');
            if (!ascending) {
                rows.forEach(function (row) { body.appendChild(row); });
                return;
            }
            var height = scroll.scrollHeight;
            rows.reverse().forEach(function (row) { body.insertBefore(row, body.firstElementChild); });
            scroll.scrollTop += scroll.scrollHeight - height;
            table.dataset.skipped = Math.max(0, skipped - take);
        });
    }

    document.addEventListener('scroll', function (event) {
        if (event.target.classList && event.target.classList.contains('register__scroll')) loadMore(event.target);
    }, true);

    // Selection: click selects one row, Ctrl-click toggles, Shift-click extends from the anchor.
    document.addEventListener('click', function (event) {
        var row = event.target.closest('.register__rows tr[data-id]');
        if (!row || row.classList.contains('editRow') || Number(row.dataset.id) <= 0) return;
        var body = row.parentElement;
        var anchor = body.querySelector('tr[data-anchor]');
        if (event.shiftKey && anchor) {
            var rows = Array.prototype.slice.call(body.rows);
            var from = rows.indexOf(anchor), to = rows.indexOf(row);
            rows.forEach(function (other, index) {
                other.classList.toggle('register__row--selected', Number(other.dataset.id) > 0 &&
                    index >= Math.min(from, to) && index <= Math.max(from, to));
            });
            return;
        }
        if (!event.ctrlKey && !event.metaKey) {
            body.querySelectorAll('.register__row--selected').forEach(function (other) { other.classList.remove('register__row--selected'); });
        }
        if (event.ctrlKey || event.metaKey) row.classList.toggle('register__row--selected');
        else row.classList.add('register__row--selected');
        if (anchor) delete anchor.dataset.anchor;
        row.dataset.anchor = 'true';
    });

    // Context menu on the selected rows.
    function closeMenu() {
        var menu = document.querySelector('.contextNavHost');
        if (menu) menu.remove();
    }

    document.addEventListener('contextmenu', function (event) {
        var row = event.target.closest('.register__rows tr[data-id]');
        closeMenu();
        if (!row) return;
        event.preventDefault();
        if (!row.classList.contains('register__row--selected') && Number(row.dataset.id) > 0) {
            row.parentElement.querySelectorAll('.register__row--selected').forEach(function (other) { other.classList.remove('register__row--selected'); });
            row.classList.add('register__row--selected');
        }
        var ids = Array.prototype.map.call(row.parentElement.querySelectorAll('.register__row--selected'), function (selected) { return selected.dataset.id; });
        var url = '/transactions/contextnav?ids=' + ids.join(',') + '&anchorId=' + row.dataset.id;
        lm.request(url).then(function (response) {
            if (response.status !== 200) return;
            return response.text().then(function (html) {
                var host = document.createElement('div');
                host.className = 'contextNavHost';
                host.style.left = event.clientX + 'px';
                host.style.top = event.clientY + 'px';
                host.innerHTML = html;
                document.body.appendChild(host);
                var first = host.querySelector('button');
                if (first) first.focus();
            });
        });
    });

    document.addEventListener('click', function (event) {
        var menu = event.target.closest('.contextNavHost');
        var action = event.target.closest('[data-context-action]');
        closeMenu();
        if (!menu || !action) return;
        var row = document.querySelector('.register__rows tr[data-id="' + action.dataset.id + '"]');
        if (!row) return;
        if (action.dataset.contextAction === 'edit') {
            lm.rowEditor.edit(row);
        } else {
            lm.rowEditor.insert('/transactions/insertrow?anchorId=' + action.dataset.id, null, row, true);
        }
    });

    document.addEventListener('keydown', function (event) {
        if (event.key === 'Escape') closeMenu();
    });

    // Sort and column filters replace the whole table.
    document.addEventListener('click', function (event) {
        var table = event.target.closest('.register');
        if (!table) return;
        if (event.target.closest('.register__sort')) {
            lm.request('/transactions/sort', {}).then(function (response) { return response.text(); }).then(function (html) {
                replaceTable(table, html);
            });
            return;
        }
        var button = event.target.closest('.register__filterButton');
        var close = event.target.closest('.registerFilter__close');
        if (close) close.closest('form').hidden = true;
        if (!button) return;
        table.querySelectorAll('.registerFilter').forEach(function (form) {
            form.hidden = form.dataset.filterColumn !== button.dataset.filterColumn || !form.hidden;
            if (form.hidden) return;
            form.style.left = Math.min(button.closest('th').offsetLeft, table.clientWidth - form.offsetWidth) + 'px';
            form.querySelector('input:not([type=hidden])').focus();
        });
    });

    document.addEventListener('submit', function (event) {
        var form = event.target;
        if (!form.classList.contains('registerFilter')) return;
        event.preventDefault();
        event.stopPropagation();
        var data = new FormData(form);
        if (event.submitter && event.submitter.name) data.append(event.submitter.name, event.submitter.value);
        var table = form.closest('.register');
        lm.request('/transactions/filter', data).then(function (response) {
            return response.text().then(function (html) {
                if (response.ok) replaceTable(table, html);
                else if (html) form.outerHTML = html;
            });
        });
    }, true);

    // Category inputs: the kind (category/split/transfer) follows the text, and the subcategory
    // input offers the subcategories of the chosen category, or the accounts for a transfer.
    function categoryChanged(input, openSplits) {
        var scope = input.closest('[data-split-label]') || input.closest('form') || input.closest('tr');
        var row = input.closest('tr');
        var value = input.value.trim();
        var kind = scope.dataset && value && value === scope.dataset.transferLabel ? 'transfer'
            : scope.dataset && value && value === scope.dataset.splitLabel ? 'split' : 'category';
        var kindInput = row.querySelector('[name$=CategoryKind]');
        if (kindInput) kindInput.value = kind;
        var sub = row.querySelector('.editRow__subCategory');
        var list = kind === 'transfer' ? scope.querySelector('datalist[data-transfer]')
            : Array.prototype.find.call(scope.querySelectorAll('datalist[data-category]'), function (candidate) {
                return candidate.dataset.category.toLowerCase() === value.toLowerCase();
            });
        if (sub) sub.setAttribute('list', list ? list.id : '');
        if (kind === 'split' && openSplits && row.classList.contains('editRow')) openSplitsFor(row);
    }

    document.addEventListener('change', function (event) {
        if (event.target.classList && event.target.classList.contains('editRow__category')) categoryChanged(event.target, true);
    });

    document.addEventListener('lm:editrow', function (event) {
        event.target.querySelectorAll('.editRow__category').forEach(function (input) { categoryChanged(input, false); });
    });

    // Import-rule suggestion for the row in edit: from its Rules button, and once its purpose is typed.
    document.addEventListener('click', function (event) {
        var button = event.target.closest('.editRow__rules');
        if (button) applyRules(button.closest('tr'));
    });
    document.addEventListener('change', function (event) {
        var row = event.target.name === 'Purpose' && event.target.closest('tr');
        if (row && row.querySelector('.editRow__rules')) applyRules(row);
    });

    function applyRules(row) {
        var get = function (name) { return row.querySelector('[name=' + name + ']'); };
        var plain = get('CategoryKind').value === 'category';
        lm.request('/importrules/apply', {
            Purpose: get('Purpose').value, RecipientName: get('Recipient').value,
            CategoryName: plain ? get('Category').value : '', SubCategoryName: plain ? get('SubCategory').value : '',
            AllowCategory: plain, AllowTransfer: plain
        }).then(function (response) { return response.json(); }).then(function (result) {
            if (result.recipient) get('Recipient').value = result.recipient;
            if (plain && result.category) {
                get('Category').value = result.category;
                get('SubCategory').value = result.subCategory || '';
                categoryChanged(get('Category'), false);
            }
            row.dataset.dirty = 'true';
        });
    }

    // Splits dialog: from a row in edit (the lines go back into its hidden Splits[i].* inputs), or
    // for a saved split row (POST /transactions/savesplits, the returned row replaces it).
    function openSplitsFor(row) {
        splitsEditor = row;
        lm.popup.open('/transactions/splitsdialog').then(function () { splitsEditor = null; });
    }

    document.addEventListener('click', function (event) {
        var button = event.target.closest('.editRow__splits');
        if (button) openSplitsFor(button.closest('tr'));
    });

    function parseAmount(text) {
        text = (text || '').replace(/[\s'’]/g, '');
        var comma = text.lastIndexOf(','), point = text.lastIndexOf('.');
        if (comma > point) text = text.replace(/\./g, '').replace(',', '.');
        else text = text.replace(/,/g, '');
        return Math.abs(parseFloat(text)) || 0;
    }

    register.bindSplits = function (formId, popupId) {
        var form = lm.popup.get(popupId).querySelector('#' + formId);
        var lines = form.querySelector('.splitsDialog__lines');
        var template = form.querySelector('.splitsDialog__template').innerHTML;
        var editor = splitsEditor;

        function renumber() {
            Array.prototype.forEach.call(lines.rows, function (line, index) {
                line.querySelectorAll('[name]').forEach(function (input) {
                    input.name = input.name.replace(/^splits\[[^\]]*\]/, 'splits[' + index + ']');
                });
            });
            var sum = 0;
            lines.querySelectorAll('.splitsDialog__amount').forEach(function (input) { sum += parseAmount(input.value); });
            var parent = parseAmount(form.querySelector('.splitsDialog__parent').value);
            var sumOutput = form.querySelector('.splitsDialog__sum');
            sumOutput.value = sum.toFixed(2);
            sumOutput.classList.toggle('input--invalid', Math.abs(sum - parent) >= 0.005);
        }

        function addLine(values) {
            lines.insertAdjacentHTML('beforeend', template.replace(/__index__/g, lines.rows.length));
            var line = lines.rows[lines.rows.length - 1];
            Object.keys(values || {}).forEach(function (field) {
                line.querySelector('[data-split-field=' + field + ']').value = values[field];
            });
            return line;
        }

        if (editor) {
            var amount = editor.querySelector('[name=Payment]').value || editor.querySelector('[name=Deposit]').value;
            form.querySelector('.splitsDialog__parent').value = parseAmount(amount).toFixed(2);
            var hidden = editor.querySelectorAll('.editRow__splitLines input[name$=".Category"]');
            if (hidden.length) {
                lines.innerHTML = '';
                hidden.forEach(function (input) {
                    var prefix = input.name.slice(0, -'Category'.length);
                    var values = {};
                    ['ID', 'Category', 'SubCategory', 'Amount', 'Purpose'].forEach(function (field) {
                        values[field] = editor.querySelector('[name="' + prefix + field + '"]').value;
                    });
                    addLine(values);
                });
            }
        }
        form.querySelectorAll('.editRow__category').forEach(function (input) { categoryChanged(input, false); });
        renumber();

        form.querySelector('.splitsDialog__add').addEventListener('click', function () {
            addLine().querySelector('input:not([type=hidden])').focus();
            renumber();
        });
        lines.addEventListener('click', function (event) {
            if (!event.target.closest('.splitsDialog__remove')) return;
            event.target.closest('tr').remove();
            renumber();
            lm.form.markDirty(form);
        });
        lines.addEventListener('input', renumber);

        form.addEventListener('submit', function (event) {
            event.preventDefault();
            event.stopPropagation();
            if (editor) {
                var target = editor.querySelector('.editRow__splitLines');
                target.innerHTML = '';
                Array.prototype.forEach.call(lines.rows, function (line, index) {
                    line.querySelectorAll('[data-split-field]').forEach(function (input) {
                        var hiddenInput = document.createElement('input');
                        hiddenInput.type = 'hidden';
                        hiddenInput.name = 'Splits[' + index + '].' + input.dataset.splitField;
                        hiddenInput.value = input.value;
                        target.appendChild(hiddenInput);
                    });
                });
                editor.querySelector('[name=CategoryKind]').value = 'split';
                editor.querySelector('[name=Category]').value = editor.dataset.splitLabel;
                editor.querySelector('[name=SubCategory]').value = '';
                editor.dataset.dirty = 'true';
                lm.popup.close(popupId, 'ok');
                return;
            }
            lm.request('/transactions/savesplits', new FormData(form)).then(function (response) {
                if (!response.ok) return lm.handleReply(response, null, document.createElement('div'));
                return response.text().then(function (html) {
                    var id = form.dataset.transactionId;
                    var old = document.querySelector('.register__rows tr[data-id="' + id + '"]');
                    if (old) old.replaceWith(lm.rowEditor.parseRows(html)[0]);
                    lm.popup.close(popupId, 'ok');
                });
            });
        }, false);
    };
})();

// ---- Payments, recipients, categories, import rules ---------------------------------------------
(function () {
    'use strict';
    var lm = window.lorsaLio.localMoney;

    // Payments: the header box ticks or clears every due row.
    document.addEventListener('change', function (event) {
        var all = event.target.closest('.paymentsTable__all');
        if (all) all.form.querySelectorAll('input[name=Keys]').forEach(function (box) { box.checked = all.checked; });
    });

    // Payments/Edit posts itself: an unknown recipient asks (ConfirmPayee) and resends with
    // CreatePayee=true; an unknown category asks through the register's confirm and resends.
    function savePayment(form, button) {
        var data = new FormData(form);
        if (button) data.append('Button', button);
        var popupId = form.closest('.popup').id;
        return lm.request('/payments/edit', data).then(function (response) {
            var confirmField = response.headers.get('X-Register-Confirm');
            if (confirmField) {
                var name = form.elements[confirmField].value;
                return lm.popup.open('/transactions/confirmpayee?name=' + encodeURIComponent(name)).then(function (choice) {
                    if (choice !== 'yes') return;
                    form.elements.CreatePayee.value = 'true';
                    return savePayment(form, button);
                });
            }
            return lm.handleReply(response, popupId).then(function () {
                var again = lm.popup.get(popupId) && lm.popup.get(popupId).querySelector('.paymentEditForm');
                if (!again || again === form) return;
                if (again.querySelector('.dialogForm__error, .input--invalid')) lm.form.markDirty(again);
                again.elements.CreatePayee.value = data.get('CreatePayee');
                return lm.rowEditor.confirmCategory(again, again.dataset.invalidField).then(function (created) {
                    if (created) return savePayment(again, button);
                });
            });
        });
    }

    document.addEventListener('submit', function (event) {
        var form = event.target;
        if (!form.classList.contains('paymentEditForm')) return;
        event.preventDefault();
        event.stopPropagation();
        savePayment(form, event.submitter && event.submitter.value);
    }, true);

    // Import rule editor: only the inputs of the chosen source and destination kinds are shown.
    document.addEventListener('change', function (event) {
        var select = event.target;
        if (!select.matches('.tr--importRule select')) return;
        select.closest('tr').querySelectorAll('[data-rule-kind="' + select.name + '"]').forEach(function (input) {
            input.hidden = input.dataset.ruleKinds.split(' ').indexOf(select.value) < 0;
        });
    });

    // Import rules in the content or in a popup (data-popup-id): up/down re-renders the list, delete
    // and import refresh the view, or in a popup the popup reloads its own list.
    document.addEventListener('click', function (event) {
        var button = event.target.closest('[data-rule-move], [data-rule-delete], [data-rule-import]');
        if (!button) return;
        var list = button.closest('.importRules');
        var popupId = list.dataset.popupId || '';
        var row = button.closest('tr');
        if (button.dataset.ruleMove) {
            lm.request('/importrules/move', { ID: row.dataset.id, Direction: button.dataset.ruleMove, PopupID: popupId })
                .then(function (response) { return lm.handleReply(response, null, list.parentElement); });
            return;
        }
        var reply = button.dataset.ruleDelete !== undefined
            ? lm.request('/importrules/delete', { ID: row.dataset.id, PopupID: popupId })
            : lm.request('/importrules/import?format=' + button.dataset.ruleImport + '&popupId=' + encodeURIComponent(popupId), {});
        reply.then(function (response) { return lm.handleReply(response, null); }).then(function () {
            if (popupId) lm.load(lm.withPopupId('/importrules', popupId), list.parentElement);
        });
    });

    // Drag a rule row to a new place; the new order is posted once it is dropped.
    var dragged = null;
    document.addEventListener('dragstart', function (event) {
        dragged = event.target.closest && event.target.closest('.tr--importRule[draggable]');
        if (dragged) event.dataTransfer.setData('text/plain', dragged.dataset.id);
    });
    document.addEventListener('dragover', function (event) {
        var over = dragged && event.target.closest('.tr--importRule');
        if (!over || over === dragged || over.parentElement !== dragged.parentElement) return;
        event.preventDefault();
        var after = event.clientY > over.getBoundingClientRect().top + over.offsetHeight / 2;
        over.parentElement.insertBefore(dragged, after ? over.nextSibling : over);
    });
    document.addEventListener('dragend', function () {
        if (!dragged) return;
        var data = new URLSearchParams();
        dragged.parentElement.querySelectorAll('.tr--importRule').forEach(function (row) {
            if (row.dataset.id !== '0') data.append('IDs', row.dataset.id);
        });
        dragged = null;
        lm.request('/importrules/order', data);
    });
})();
